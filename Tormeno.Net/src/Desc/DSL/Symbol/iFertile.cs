/*
 * Contract for adding a child whose type is the same self-referencing T.
 */
namespace Tormeno.Net.Desc.DSL.Symbol
{
    public interface iFertile<in T> where T : iFertile<T>
    {
        void addChildren(T child);
    }
}
