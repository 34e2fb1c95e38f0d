/*
 * Range with Min and Max, where check returns an int and writes a saturated value to its out
 * parameter.
 */
namespace Tormeno.Net.Desc
{
    public interface iConstrain<T>
    {
        T Min { get; }
        T Max { get; }
        int check(T value, out T saturated_value);
    }
}
