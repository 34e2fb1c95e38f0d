/*
 * Contract that turns an expression string into an Instance; the scheme iContext builds on it.
 */
namespace Tormeno.Net.Desc.DSL.Scheme
{
    public interface iResolver
    {
        Instance resolve(string expression);
    }

}
