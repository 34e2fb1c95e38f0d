/*
 * Looks up a parameter value by name, reporting success as a bool and passing the value out.
 */
namespace Tormeno.Net.Desc.DSL.Symbol
{
    public interface iParamResolver
    {
        bool tryResolve(string param_name, out string param_value);
    }
}
