/*
 * Turns diagnostic cause records into a compact byte stream and back. Encoder.save appends records
 * to its fixed-size Data stream, and Decoder.decode reads a stream until it is empty, handing each
 * record to an iCauseReceiver. Both sides remember the previous record's channel and cause. A
 * header flag can then stand in for a repeated channel byte, or for a cause that is the previous
 * cause plus one. The header bits and the length codes must match between packState/unpackState
 * and packDataLength/unpackDataLength: codes 0 to 4 mean 0, 1, 2, 4 and 8 data bytes.
 */
namespace Tormeno.Net.Service.Diag
{
    using System;
    using Desc;
    using Libs;

    class Decoder
    {
        public interface iCauseReceiver {
            /// <summary>
            /// The receiver gets the stream positioned at the record's data. Returning false stops
            /// decoding, and decode then returns false.
            /// </summary>
            bool push(int channel, int cause, eCauseState state, bool disabled, SerialStream data, int data_length);
        }

        public static bool decode(byte[] buff, int offset, int length, iCauseReceiver recv)
        {
            // Without a receiver nothing is read and the call fails at once.
            if (recv == null)
                return false;

            var strm = new SerialStream(256);

            strm.attach(buff, offset, length);

            // A value of -1 means no record has been read yet.
            int init_channel = -1;
            int init_cause   = -1;

            while (!strm.Empty) {


                // Header bits: 0–1 hold the state, 2 the disabled flag, 3–5 the length code, 6
                // "cause is previous plus one", and 7 "same channel as previous".
                int p = strm.pop();

                int channel = ((p & 0x80) != 0) ? init_channel : strm.pop();
                int cause   = ((p & 0x40) != 0) ? init_cause + 1 : strm.pop();

                // A first record with bit 7 set has no previous channel (-1), which makes decode
                // return false. With bit 6 set on the first record, the cause becomes -1 + 1 = 0.
                if (channel == -1 || cause == -1) {
                    return false;
                }

                var state    = unpackState(p & 3);
                var disabled = (p & 4) != 0;
                var datalen  = unpackDataLength((p >> 3) & 7);


                // decode itself does not skip the data bytes. The receiver has to read exactly
                // datalen bytes from strm, or the next header is read from the wrong position.
                if (!recv.push(channel, cause, state, disabled, strm, datalen))
                    return false;

                // The references move only after a record is accepted, so the next record's flags
                // refer to this one.
                init_channel = channel;
                init_cause   = cause;
            }

            return true;
        }

        private static eCauseState unpackState(int v)
        {
            switch (v) {
                case 0:
                    return eCauseState.Ok;
                case 1:
                    return eCauseState.Warning;
                case 2:
                    return eCauseState.Alarm;
                default:
                    // Code 3 and any wider value map to Unknown.
                    return eCauseState.Unknown;
            }
        }

        private static byte unpackDataLength(int v)
        {
            switch (v) {
                case 0:
                    return 0;
                case 1:
                    return 1;
                case 2:
                    return 2;
                case 3:
                    return 4;
                case 4:
                    return 8;
                default:
                    // Codes 5 to 7 fall back to 0 data bytes.
                    return 0;
            }
        }
    }

    /// <summary>
    /// Packs causes into the stream Decoder reads: a header byte (state, disabled, data length
    /// code, "next cause" and "same channel" flags), the channel and cause bytes when the flags do
    /// not spare them, then the reason's bytes (0, 1, 2, 4 or 8 of them). As the server's
    /// observer it stops at the first cause that no longer fits: getBrokenCause gives it, so the
    /// client can resume there.
    /// </summary>
    public class Encoder : Server.iObserver
    {
        /// <summary>
        /// This is the capacity given to Data. save refuses any record that would go past it.
        /// </summary>
        public const int DataCapacity = 200;

        /// <summary>
        /// This is scratch space for serialising one reason. It is cleared before each record.
        /// </summary>
        private readonly SerialStream reason_buffer = new SerialStream(16);
        private Server.Cause broken;
        /// <summary>
        /// After clear both are -1. No channel byte equals -1, and next_cause needs last_cause
        /// &gt;= 0, so the first record writes both its channel byte and its cause byte.
        /// </summary>
        private int last_channel, last_cause;

        public Encoder()
        {
            Data = new SerialStream(DataCapacity);
            clear();
        }

        public SerialStream Data { get; }

        public void clear()
        {
            // Resetting the references together with Data matters: a new buffer must not compress
            // against a record held only in the old one.
            Data.clear();
            broken = null;
            last_channel = -1;
            last_cause = -1;
        }

        public Server.Cause getBrokenCause()
        {
            return broken;
        }

        bool Server.iObserver.cause(Server.Cause c)
        {
            // If save reports no room, the cause is kept as broken, and returning false stops the
            // server's walk. Data then holds only the records that fitted.
            if (c.save(this))
                return true;
            broken = c;
            return false;
        }

        public bool save(int address, eCauseState state, bool disabled, Instance reason)
        {
            // The address holds the channel in bits 8–15 and the cause in bits 0–7. For example,
            // 0x0305 gives channel 3 and cause 5.
            int channel = (address >> 8) & 0xFF;
            int cause = address & 0xFF;

            reason_buffer.clear();
            // A null reason writes nothing, so the record carries 0 data bytes.
            reason?.save(reason_buffer);
            int len = reason_buffer.Length;
            int len_code = packDataLength(len);
            if (len_code < 0)
                throw new InvalidOperationException("Аргумент причины " + address.ToString("X4") + " занимает " + len + " байт (допустимо 0, 1, 2, 4, 8)");

            bool same_channel = channel == last_channel;
            bool next_cause = last_cause >= 0 && cause == last_cause + 1;
            // Example: for a record after channel 3, cause 4 with a 2-byte reason, address 0x0305
            // needs only 1 + 0 + 0 + 2 = 3 bytes.
            int size = 1 + (same_channel ? 0 : 1) + (next_cause ? 0 : 1) + len;
            // The space is checked before any byte is pushed. A record is therefore written whole
            // or not at all, and last_channel/last_cause stay on the last record actually written.
            if (Data.Capacity - Data.WritePosition < size)
                return false;

            // Example: Alarm, not disabled, 2 data bytes, same channel and next cause give 2 | 0 |
            // (2 << 3) | 0x40 | 0x80 = 0xD2.
            int header = packState(state) | (disabled ? 4 : 0) | (len_code << 3) | (next_cause ? 0x40 : 0) | (same_channel ? 0x80 : 0);
            Data.push((byte)header);
            if (!same_channel) Data.push((byte)channel);
            if (!next_cause) Data.push((byte)cause);
            // The reason bytes are copied from the scratch stream's read position, so exactly len
            // bytes follow the header.
            Data.write(reason_buffer.Host, reason_buffer.ReadPosition, len);

            last_channel = channel;
            last_cause = cause;
            return true;
        }

        private static int packState(eCauseState s)
        {
            switch (s) {
                case eCauseState.Ok: return 0;
                case eCauseState.Warning: return 1;
                case eCauseState.Alarm: return 2;
                // Unknown and any other state share code 3, which Decoder reads back as Unknown.
                default: return 3;
            }
        }

        private static int packDataLength(int len)
        {
            switch (len) {
                case 0: return 0;
                case 1: return 1;
                case 2: return 2;
                case 4: return 3;
                case 8: return 4;
                // -1 marks a length the header cannot express. save rejects it with an exception.
                default: return -1;
            }
        }
    }


}
