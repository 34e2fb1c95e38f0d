/*
 * Packet frame with a byte ID and a settable Empty flag. It is assembled into or disassembled from
 * an iPacket, each reporting success as a bool, and is serialized to and from a SerialStream.
 */
using Tormeno.Net.Libs;

namespace Tormeno.Net
{
    public interface iFrame
    {        
        byte ID { get; }
        bool Empty { get; set; }
        bool assemble(iPacket pkt);
        bool disassemble(iPacket pkt);
        void serialize(SerialStream dest);              
        void deserialize(SerialStream src);
    }
}
