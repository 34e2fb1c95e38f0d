/*
 * Entity that wraps an iType; struct and bitfield types select their items as iTypeProxy.
 */
namespace Tormeno.Net.Desc
{
    public interface iTypeProxy : iEntity
    {
        iType Type { get; }
    }
}
