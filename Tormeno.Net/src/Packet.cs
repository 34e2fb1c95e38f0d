/*
 * Packet holds a channel frame plus optional transport and Ouroboros frames and converts them to
 * and from bytes. serialize and deserialize handle the bare frames, while serializePacket and
 * deserializePacket add the guard byte 0x5A, a length byte and a CRC16. In every form the
 * transport frame's length rides in the high nibble of the channel header byte, so that frame must
 * stay under 16 bytes. The render methods turn a packet into text or into a PacketView summary.
 */
using Tormeno.Net.Desc;
using Tormeno.Net.Libs;
using Tormeno.Net.Pkt;
using Tormeno.UDDB;
using Tormeno.UDDB.Access;
using System;
using static Tormeno.UDDB.Access.AccessDB;
using static Tormeno.UDDB.Access.AccessDevice;
using static Tormeno.UDDB.Access.AccessIntf;

namespace Tormeno.Net
{
    public class Packet : iPacket
    {
        /// <summary>
        /// Attributes keyed by ePacketTags; clone copies them, createConfirmation looks for
        /// SkipConfirmation, and render prints them when PacketAttributes is set.
        /// </summary>
        Libs.Tags<ePacketTags, int> tags;

        public static void InitFrameFactory()
        {
            // FrameFactory gets the parameterless constructor, so packets it makes start with all
            // three frames allocated.
            FrameFactory.registerFrameFabric(() => new Packet());
        }

        void ctor()
        {
            tags = new Libs.Tags<ePacketTags, int>();
        }

        public Packet()
        {
            ctor();
            CHN = new ChannelFrame();
            TRN = new TransportFrame();
            URB = new OuroborosFrame();
        }

        /// <summary>
        /// Deep copy through each frame's copy constructor; a frame that is null in the source
        /// stays null. Tags are not copied here; clone adds them afterwards.
        /// </summary>
        public Packet(iPacket src)
        {
            ctor();
            CHN = src.CHN() == null ? null : new ChannelFrame(src.CHN());
            TRN = src.TRN() == null ? null : new TransportFrame(src.TRN());
            URB = src.URB() == null ? null : new OuroborosFrame(src.URB());
        }

        /// <summary>
        /// Only the channel frame is built; TRN and URB stay null, which serialize and
        /// serializePacket skip.
        /// </summary>
        public Packet(ushort pid, ChannelFrame.eCommand cmd)
        {
            ctor();
            CHN = new ChannelFrame(pid, cmd);
        }

        public ChannelFrame CHN { get; private set; }
        public TransportFrame TRN { get; private set; }
        public OuroborosFrame URB { get; private set; }

        public iPacket clone()
        {
            var dup = new Packet(this);
            dup.Tags.copyFrom(Tags);
            return dup;
        }

        public Libs.Tags<ePacketTags, int> Tags => tags;

        public iFrame this[eFrameID frame]
        {
            get
            {
                if (frame == eFrameID.URB) return URB;
                if (frame == eFrameID.CHN) return CHN;
                if (frame == eFrameID.TRN) return TRN;
                return null;
            }
        }

        /// <summary>
        /// Equality rests on the channel PID alone; the transport and Ouroboros frames are not
        /// compared.
        /// </summary>
        public bool Equals(iPacket other)
        {
            return other.getPID() == CHN.PID;
        }



        // =========================================

        public byte ID => 0x5A;
        public bool Empty { get => false; set { } }

        public bool assemble(iPacket pkt)
        {
            return true;
        }

        public bool disassemble(iPacket pkt)
        {
            return true;
        }

        /// <summary>
        /// Writes the frames back to back with no guard byte, length byte or CRC; exceptions from
        /// the frames reach the caller.
        /// </summary>
        public void serialize(SerialStream dest)
        {
            bool thrown = CHN.disassemble(this) && (TRN == null || TRN.disassemble(this)) && (URB == null || URB.disassemble(this));
            int tx = dest.WritePosition; // позиция байта с длиной TRN-поля
            try
            {
                CHN.serialize(dest);
                if (TRN!=null)
                {
                    int ty = dest.WritePosition;
                    TRN.serialize(dest);
                    int len = dest.WritePosition - ty;
                    if (len >= 16) throw new PacketException("Ошибка длинны TransportField");
                    // ChannelFrame writes only the low four bits of its header byte, so the
                    // transport length goes in the high nibble; a 9-byte transport frame ORs in
                    // 0x90.
                    dest.Host[tx] |= (byte)((len & 0xF) << 4);
                }
                if (URB != null) URB.serialize(dest);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Reads the bare layout; the transport length comes from the high nibble of the channel
        /// header byte, with 0 meaning no transport frame follows.
        /// </summary>
        public void deserialize(SerialStream src)
        {
            // One byte is taken from the stream and discarded before the channel header is peeked.
            SerialStreamStuff.pop_byte(src);
            int urb_len = src.peek() >> 4;
            try
            {
                CHN.deserialize(src);
                if (urb_len != 0)
                {
                    int tx = src.ReadPosition;
                    TRN.deserialize(src);
                    if (urb_len != src.ReadPosition - tx)
                        throw new PacketException("Ошибка длинны TransportField");
                }
                URB.deserialize(src);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            bool thrown = CHN.assemble(this) && TRN.assemble(this) && URB.assemble(this);
        }

        /// <summary>
        /// Writes 0x5A, a length byte, the frames and a CRC16 low byte first; a failing frame gives
        /// false instead of an exception, and bytes already pushed stay in dest.
        /// </summary>
        public bool serializePacket(SerialStream dest)
        {
            bool thrown = CHN.disassemble(this) && (TRN == null || TRN.disassemble(this)) && (URB == null || URB.disassemble(this));
            dest.push(0x5A);
            int lx = dest.WritePosition; // позиция для поля длинны пакета
            dest.push(0);
            int tx = dest.WritePosition; // позиция байта с длиной TRN-поля
            int pkt_size, crc;
            try
            {
                CHN.serialize(dest);
                if (TRN != null)
                {
                    int ty = dest.WritePosition;
                    TRN.serialize(dest);
                    int len = dest.WritePosition - ty;
                    if (len >= 16) throw new PacketException("Ошибка длинны TransportField");
                    dest.Host[tx] |= (byte)((len & 0xF) << 4);
                }
                if (URB != null) URB.serialize(dest);
            }
            catch (Exception)
            {
                return false;
            }
            // The length byte counts itself, the frames and the two CRC bytes; a 3-byte channel
            // frame alone gives pkt_size 4, length byte 6 and 7 bytes on the wire.
            pkt_size = dest.WritePosition - lx;
            dest.Host[lx] = (byte)(pkt_size + 2);
            crc = CRC16.calc(dest.Host, lx, pkt_size);
            dest.push((byte)crc);
            dest.push((byte)(crc >> 8));
            return true;
        }

        /// <summary>
        /// Reverses serializePacket: checks the guard byte and CRC, reads the frames within the
        /// announced length, then assembles them; any failure returns false rather than throwing.
        /// </summary>
        public bool deserializePacket(SerialStream src)
        {
            if (src.Length < 6) return false; // минимальный размер пакета
            if (src.pop() != 0x5A) return false; // ошибка в guardtag (ид события)
            int lx = src.ReadPosition; // позиция для поля длинны пакета
            int pkt_size = SerialStreamStuff.pop_byte(src);
            int tx = src.WritePosition; // сохранённая позиция записи
            // The write position moves to the end of this packet's CRC while the frames read, so
            // the Ouroboros frame, which sizes its data from the stream length, stops at this
            // packet; finally restores it.
            src.WritePosition = lx + pkt_size;
            int crc_value=0;
            // The channel header's high nibble gives the transport length; 0 means no transport
            // frame was written.
            int urb_len = src.peek() >> 4;
            try
            {
                CHN.deserialize(src);
                if (urb_len != 0)
                {
                    int ty = src.ReadPosition;
                    TRN.deserialize(src);
                    if (urb_len != src.ReadPosition - ty)
                        throw new PacketException("Ошибка длинны TransportField");
                }
                URB.deserialize(src);
                crc_value = (ushort)(src.pop() | src.pop() << 8);
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                src.WritePosition = tx;
            }
            // pkt_size includes the two CRC bytes, so pkt_size - 2 spans the same bytes
            // serializePacket checksummed, from the length byte to the last frame byte.
            if (CRC16.calc(src.Host, lx, pkt_size - 2) != crc_value) return false;
            return CHN.assemble(this) && TRN.assemble(this) && URB.assemble(this);
        }







        // ******** RENDERING *********

        public override string ToString()
        {
            var strm = new Tormeno.UDDB.Libs.StringStream(1024) { HumanMode = false };

            render(strm, NetManager.Instance.DeviceLibrary, ePacketRenderOptions.ChannelFieldShort |
                ePacketRenderOptions.TransportFieldShort | ePacketRenderOptions.TransportFieldFull |
                ePacketRenderOptions.OuroborosFieldShort | ePacketRenderOptions.OuroborosFieldFull |
                ePacketRenderOptions.StrongFormat);
            return strm.ToString();
        }

        /// <summary>
        /// Appends the frames chosen by options, wrapped as PKT:{...} under StrongFormat; any
        /// exception is written into dest as text instead of being thrown, so the output may be
        /// partial.
        /// </summary>
        public void render(UDDB.Libs.StringStream dest, iDeviceLibrary dev_lib, ePacketRenderOptions options)
        {
            try
            {

                if (options.HasFlag(ePacketRenderOptions.StrongFormat)) dest.push("PKT:{");
                if (options.HasFlag(ePacketRenderOptions.ChannelFieldShort) || options.HasFlag(ePacketRenderOptions.ChannelFieldFull)) CHN.render(dest, dev_lib, options);
                if (options.HasFlag(ePacketRenderOptions.TransportFieldShort) || options.HasFlag(ePacketRenderOptions.TransportFieldFull))
                {
                    if (TRN!=null&&!TRN.Empty)
                    {
                        dest.push(' ');
                        dest.push_formating_string(dest.LF);
                        TRN.render(dest, dev_lib, options);
                    }
                }
                if (options.HasFlag(ePacketRenderOptions.OuroborosFieldShort) || options.HasFlag(ePacketRenderOptions.OuroborosFieldFull))
                {
                    if (URB!=null&&!URB.Empty)
                    {
                        dest.push(' ');
                        dest.push_formating_string(dest.LF);
                        URB.render(dest, dev_lib, options);
                        dest.push_formating_string(dest.LF);
                    }
                }
                if (options.HasFlag(ePacketRenderOptions.PacketAttributes))
                {
                    // A comma separates the tags from earlier output unless the last character is
                    // already a comma or a space, or no last character is available.
                    if (dest.tryGetLastChar(out char lc) && lc != ',' && lc != ' ')
                        dest.push(',');
                    if (options.HasFlag(ePacketRenderOptions.StrongFormat))
                        dest.push("Attr:{");
                    dest.push(Tags.ToString());
                    if (options.HasFlag(ePacketRenderOptions.StrongFormat))
                        dest.push('}');
                }
                if (options.HasFlag(ePacketRenderOptions.StrongFormat)) dest.push("}");
            }
            catch (Exception ex)
            {
                dest.push(ex.ToString());
            }
        }

        /// <summary>
        /// Builds a PacketView from the full text of each present frame, the sender and recipient
        /// from the transport frame, and a type and reply flag that a non-empty Ouroboros frame
        /// overrides.
        /// </summary>
        public PacketView render()
        {
            var dev_lib = NetManager.Instance.DeviceLibrary;
            var strm = new Tormeno.UDDB.Libs.StringStream(1024) { HumanMode = false };
            var view = new PacketView();
            view.type = PacketView.eType.System;

            strm.clear();
            view.pid = CHN.PID.ToString("X");
            CHN.render(strm, dev_lib, ePacketRenderOptions.ChannelFieldFull);
            view.chn_field = strm.ToString();
            // size is a running estimate: 5 for the channel part, 16 more for a non-empty
            // transport frame, then 5 plus the URB data length; 5 + 16 + 5 + 3 = 29 for three data
            // bytes.
            view.size = 5;

            strm.clear();
            if (TRN!=null&&!TRN.Empty)
            {
                var trn = TRN;
                trn.render(strm, dev_lib, ePacketRenderOptions.TransportFieldFull);
                view.trn_field = strm.ToString();
                view.size += 16;
                // reply is true when the transport direction is Forward; a non-empty Ouroboros
                // frame later replaces it with its ReplyFlag.
                view.reply = (trn.Direction == eTransportDirection.Forward);
                view.sender = trn.BPath.ToString();
                switch (trn.Cmd)
                {
                    case eTransportCommand.Confirmation:
                        // A confirmation counts as System only for a Delivery result; any other
                        // result marks the view as Error and puts the code's text in args.
                        if (trn.ResultCode == eTransportResultCode.Delivery) view.type = PacketView.eType.System;
                        else
                        {
                            view.type = PacketView.eType.Error;
                            view.args = new ResultCode(trn.ResultCode).ToString();
                        }
                        break;
                    case eTransportCommand.Broadcast:
                        view.recipient = Tormeno.Net.Pkt.TransportStuff.render(trn.BroadcastTarget);
                        break;
                    case eTransportCommand.Mail:
                        view.recipient = trn.FPath.ToString();
                        break;
                    case eTransportCommand.Echo:
                        view.recipient = "#" + trn.EchoID.ToString("X");
                        break;
                }
            }


            strm.clear();
            if (URB != null && !URB.Empty)
            {
                var urb = URB;
                view.size += 5 + urb.Data.WritePosition;
                urb.render(strm, dev_lib, ePacketRenderOptions.OuroborosFieldFull);
                view.urb_field = strm.ToString();
                view.vid = URB.DeviceID;
                view.reply = urb.ReplyFlag;
                // A result-bearing frame is System when the code is 0 and Error otherwise; a frame
                // without a result flag is a Command.
                if (urb.tryGetResultCode(out eURBResultCode rc))
                    view.type = rc == 0 ? PacketView.eType.System : PacketView.eType.Error;
                else
                    view.type = PacketView.eType.Command;
                urb.render(view, dev_lib);
            }
            return view;
        }
    }
}
