/*
 * Graph node that belongs to a settable iVirtualNet.
 */
namespace Tormeno.Net
{
    public interface iNetDevice : Graph.iNode
    {
        iVirtualNet Net { get; set; }
    }

}
