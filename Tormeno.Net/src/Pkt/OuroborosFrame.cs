/*
 * OuroborosFrame carries a device request or reply: a header byte with result, reply, access level
 * and command bits, a 16-bit device ID, interface and element IDs, and a variable Data payload.
 * serialize writes nothing for an empty frame, and deserialize treats a stream with exactly two
 * bytes left as an empty frame and otherwise takes everything but the last two bytes as Data. A
 * result frame's Data is a single result-code byte, read by tryGetResultCode and render.
 */
using Tormeno.Net.Desc;
using Tormeno.Net.Libs;
using Tormeno.UDDB.Access;
using static Tormeno.UDDB.Access.AccessDB;
using static Tormeno.UDDB.Access.AccessDevice;
using static Tormeno.UDDB.Access.AccessIntf;

namespace Tormeno.Net.Pkt
{
    public class OuroborosFrame : iFrame
    {

        public bool ResultFlag { get; set; }

        public bool ReplyFlag { get; set; }

        public Tormeno.UDDB.AccessLevel.eLevel Level { get; set; }

        public eURBCommand Cmd { get; set; }

        public ushort DeviceID { get; set; }
        public byte InterfaceID { get; set; }
        public byte ElementID { get; set; }

        public SerialStream Data { get; private set; }

        public OuroborosFrame()
        {
            Data = new SerialStream(256);
            Empty = true;
        }

        /// <summary>
        /// When the source is empty only the Empty flag is copied; otherwise every field is copied
        /// and Data is a new SerialStream constructed from the source's.
        /// </summary>
        public OuroborosFrame(OuroborosFrame src)
        {
            Empty = src.Empty;

            if (Empty) return;


            ResultFlag = src.ResultFlag;

            ReplyFlag = src.ReplyFlag;

            Level = src.Level;

            Cmd = src.Cmd;

            DeviceID = src.DeviceID;
            InterfaceID = src.InterfaceID;
            ElementID = src.ElementID;

            Data = new SerialStream(src.Data);
        }

        /// <summary>
        /// Returns false, with code Ok, for an empty frame or one without ResultFlag; otherwise
        /// yields the single Data byte as the code, or BadDataFormat when Data is not exactly one
        /// byte.
        /// </summary>
        public bool tryGetResultCode(out eURBResultCode code)
        {
            code = eURBResultCode.Ok;
            if (Empty || !ResultFlag) return false;
            if (Data.Length != 1)
                code = eURBResultCode.BadDataFormat;
            else
                code = (eURBResultCode)(Data.Host[0]);
            return true;
        }

        public byte ID => 26;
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
            if (Empty) return;
            // Header bits: 0x40 ResultFlag, 0x08 ReplyFlag, bits 4-5 Level, bits 0-2 Cmd; a reply
            // at level 2 with command 3 gives 0x08 | 0x20 | 3 = 0x2B.
            int header = (ResultFlag ? 0x40 : 0) | (ReplyFlag ? 0x08 : 0) | (((int)Level << 4) & 0x30) | ((int)Cmd & 7);
            SerialStreamStuff.push_byte(dest, (byte)header);
            SerialStreamStuff.push_ushort(dest, DeviceID);
            SerialStreamStuff.push_byte(dest, InterfaceID);
            SerialStreamStuff.push_byte(dest, ElementID);
            dest.write(Data.Host, 0, Data.Length);
        }

        public void deserialize(SerialStream src)
        {
            // Seven bytes is the smallest non-empty frame, five header bytes plus the two trailing
            // bytes left unread; below that only exactly two remaining bytes are accepted, as an
            // empty frame.
            if (src.Length < 7)
            {
                Empty = true;
                if (src.Length != 2) throw new PacketException("Некорректный URB-фрейм");
                return;
            }
            Empty = false;
            int header = SerialStreamStuff.pop_byte(src);
            ResultFlag = (header & 0x40) != 0;
            ReplyFlag = (header & 8) != 0;
            Level = (UDDB.AccessLevel.eLevel)((header >> 4) & 3);
            Cmd = (eURBCommand)(header & 7);
            DeviceID = SerialStreamStuff.pop_ushort(src);
            InterfaceID = SerialStreamStuff.pop_byte(src);
            ElementID = SerialStreamStuff.pop_byte(src);
            Data.clear();
            // All remaining bytes except the last two become Data; those two are left for the
            // caller, such as deserializePacket reading its CRC.
            Data.copyFrom(src, src.Length - 2);
            if (ResultFlag && Data.Length != 1)
                throw new PacketException("Некорректное поле Data URB-фрейма");
        }

        public void render(UDDB.Libs.StringStream dest, iDeviceLibrary dev_lib, ePacketRenderOptions options)
        {
            if (options.HasFlag(ePacketRenderOptions.StrongFormat))
                dest.push("URB:{");
            if (!Empty)
            {
                dest.push(ReplyFlag ? "REP," : "REQ,");

                dest.push((object)Level);
                dest.push(",");

                if (ResultFlag)
                {
                    dest.push("RC:'");
                    dest.push(((eURBResultCode)Data.Host[0]).HumanFriendlyName());
                    dest.push("',");
                }
                bool next = true;
                if (options.HasFlag(ePacketRenderOptions.OuroborosFieldFull)&&dev_lib!=null)
                {
                    // With full output and a device library, OuroborosFrameStuff.render may print
                    // the frame in its own terms; if it returns false the generic fields follow
                    // after a space.
                    if (OuroborosFrameStuff.render(this, dest, dev_lib)) next = false;
                    else dest.push(' ');
                }

                if (next)
                {
                    dest.push(Cmd.ToString());
                    dest.push(",DID:");
                    dest.push_hex(DeviceID, false);
                    dest.push(",IID:");
                    dest.push(InterfaceID);
                    dest.push(",EID:");
                    dest.push(ElementID);
                    if (!ResultFlag)
                    {
                        dest.push(",Data[");
                        dest.push(Data.Length);
                        dest.push(']');
                    }
                }
            }
            if (options.HasFlag(ePacketRenderOptions.StrongFormat))
                dest.push("}");
        }

        public override string ToString()
        {
            // Rendered without a device library and without OuroborosFieldFull, so only the
            // generic fields appear.
            var strm = new UDDB.Libs.StringStream(1024);
            render(strm, null, ePacketRenderOptions.ChannelFieldShort | ePacketRenderOptions.TransportFieldShort
                | ePacketRenderOptions.OuroborosFieldShort | ePacketRenderOptions.StrongFormat);
            return strm.ToString();
        }

    }
}
