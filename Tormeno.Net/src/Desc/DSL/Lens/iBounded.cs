/*
 * Contract for objects that report their bounding rectangle as an iRect through AABB.
 */
using Tormeno.Net.Libs;

namespace Tormeno.Net.Desc.DSL.Lens
{
    public interface iBounded
    {
        iRect AABB { get; }
    }
}
