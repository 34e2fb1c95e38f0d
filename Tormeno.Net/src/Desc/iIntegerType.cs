/*
 * Integer type with a size, a sign flag and a long default, bounded through the Min, Max and check
 * of iConstrain<long>.
 */
using Tormeno.Net.Libs;

namespace Tormeno.Net.Desc
{
    public interface iIntegerType : iType, iEntity, iMeasurable, iConstrain<long>
    {
        int Size { get; set; }
        bool Signed { get; set; }
        long Default { get; set; }
    }
}
