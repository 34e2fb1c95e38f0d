/*
 * Handler that reads or writes a named value within the given context and reports success as a
 * bool.
 */
namespace Tormeno.Net.Desc.DSL.Symbol
{
    public interface iContextAction<T>
    {
        bool tryGet(iContext<T> ctx, string name, out T value);
        bool trySet(iContext<T> ctx, string name, T value);
    }
}
