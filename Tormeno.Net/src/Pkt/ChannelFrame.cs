/*
 * ChannelFrame is a packet's fixed channel header: a command, an Async flag and a 16-bit PID,
 * written as one header byte followed by the PID. A new frame starts empty, asynchronous and set
 * to Send, and reading one marks it non-empty.
 */
using Tormeno.Net.Desc;
using Tormeno.Net.Libs;
using Tormeno.UDDB;
using Tormeno.UDDB.Access;
using static Tormeno.UDDB.Access.AccessDB;
using static Tormeno.UDDB.Access.AccessDevice;
using static Tormeno.UDDB.Access.AccessIntf;

namespace Tormeno.Net.Pkt
{
    public class ChannelFrame : iFrame
    {
        public enum eCommand
        {
            Heartbeat, Send, Repeate, Ack, Nack
        }

        /// <summary>
        /// Short names used by render, indexed by the eCommand value in declaration order.
        /// </summary>
        string[] CmdName = { "HB", "SND", "REP", "ACK", "NAK" };

        public ChannelFrame()
        {
            Empty = true;
            Async = true;
            Cmd = eCommand.Send;
        }

        public ChannelFrame(ChannelFrame src)
        {
            Empty = src.Empty;
            Async = src.Async;
            PID = src.PID;
            Cmd = src.Cmd;
        }

        public ChannelFrame(ushort pid, eCommand cmd)
        {
            PID = pid;
            Cmd = cmd;
            Async = true;
            Empty = false;
        }

        public ushort PID { get; set; }
        public eCommand Cmd { get; set; }
        public bool Async { get; set; }

        public byte ID => 17;
        public bool Empty { get; set; }

        public bool assemble(iPacket pkt)
        {
            return true;
        }

        public bool disassemble(iPacket pkt)
        {
            return true;
        }

        public void serialize(SerialStream dest)
        {
            // Header byte: bit 3 is Async, bits 0-2 the command; async Ack (3) gives 0x0B. The
            // high nibble is left clear for Packet to store the transport length.
            SerialStreamStuff.push_byte(dest, (byte)((Async ? 8 : 0) | (int)Cmd));
            SerialStreamStuff.push_ushort(dest, PID);
        }

        public void deserialize(SerialStream src)
        {
            Empty = false;
            var v = SerialStreamStuff.pop_byte(src);
            // Only bits 0-3 are decoded, so the transport length that Packet keeps in the high
            // nibble is ignored here.
            Async = (v & 8) != 0;
            Cmd = (eCommand)(v & 7);
            PID = SerialStreamStuff.pop_ushort(src);
        }

        /// <summary>
        /// The full form prints PID, command name and A or S; the short form prints name then PID;
        /// full wins when both flags are set.
        /// </summary>
        public void render(UDDB.Libs.StringStream dest, iDeviceLibrary dev_lib, ePacketRenderOptions options)
        {
            if (options.HasFlag(ePacketRenderOptions.StrongFormat))
                dest.push("CHN:{");
            if (options.HasFlag(ePacketRenderOptions.ChannelFieldFull))
            {
                dest.push_hex(PID, false);
                dest.push(",");
                dest.push(CmdName[(int)Cmd]);
                dest.push(Async ? ",A" : ",S");
            }
            else if (options.HasFlag(ePacketRenderOptions.ChannelFieldShort))
            {
                dest.push(CmdName[(int)Cmd]);
                dest.push(" ");
                dest.push_hex(PID, false);
            }
            if (options.HasFlag(ePacketRenderOptions.StrongFormat))
                dest.push("}");
        }

        public override string ToString()
        {
            return "CHN:{" + PID.ToString("X") + (Async ? ",Async," : ",Sync,") + Cmd + "}";
        }
    }
}
