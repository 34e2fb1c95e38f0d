/*
 * Holds a settable reference to a T.
 */
namespace Tormeno.Net.Desc.DSL.Symbol
{
    public interface iProxy<T>
    {
        T Reference { get; set; }
    }
}
