/*
 * Tests a PacketTraceInfo and returns a bool.
 */
namespace Tormeno.Net
{
    public interface iTraceFilter
    {
        bool filter(PacketTraceInfo pkt);
    }
}
