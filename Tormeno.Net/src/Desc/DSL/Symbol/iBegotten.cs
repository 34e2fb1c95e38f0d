/*
 * Contract for objects that expose a parent; T is covariant, so a more specific parent type can be
 * used where a general one is expected.
 */
namespace Tormeno.Net.Desc.DSL.Symbol
{
    public interface iBegotten<out T>
    {
        T Parent { get; }
    }
}
