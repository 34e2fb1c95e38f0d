/*
 * Packet link where recv returns an iPacket and send returns a bool.
 */
namespace Tormeno.Net
{
    public interface iLink
    {
        iPacket recv();
        bool send(iPacket pkt);
    }
}
