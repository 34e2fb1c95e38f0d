namespace Tormeno.Net.Service.Diag
{
    using Desc;
    using Libs;

    class Decoder
    {
        public interface iCauseReceiver {
            bool push(int channel, int cause, eCauseState state, bool disabled, SerialStream data, int data_length);
        }

        /// <summary>
        /// Walks a packed cause stream. Each record starts with a header byte: bits 0-1 give the
        /// state, bit 2 the disabled flag, bits 3-5 the data length code, bit 6 means the cause is
        /// the previous one plus one, and bit 7 means the channel is the same as before.
        /// </summary>
        public static bool decode(byte[] buff, int offset, int length, iCauseReceiver recv)
        {
            if (recv == null)
                return false;

            var strm = new SerialStream(256);

            strm.attach(buff, offset, length);

            // -1 means no previous record yet, so a first record that relies on bit 6 or bit 7 is
            // rejected as malformed.
            int init_channel = -1;
            int init_cause   = -1;

            while (!strm.Empty) {


                int p = strm.pop();

                int channel = ((p & 0x80) != 0) ? init_channel : strm.pop();
                int cause   = ((p & 0x40) != 0) ? init_cause + 1 : strm.pop();

                if (channel == -1 || cause == -1) {
                    return false;
                }

                var state    = unpackState(p & 3);
                var disabled = (p & 4) != 0;
                var datalen  = unpackDataLength((p >> 3) & 7);


                // The receiver reads the payload from the shared stream itself; it must consume
                // exactly data_length bytes, or the next header is read from the wrong position.
                if (!recv.push(channel, cause, state, disabled, strm, datalen))
                    return false;

                init_channel = channel;
                init_cause   = cause;
            }

            return true;
        }

        /// <summary>
        /// The two-bit state code 3 decodes as Unknown.
        /// </summary>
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
                    return eCauseState.Unknown;
            }
        }

        /// <summary>
        /// The length code is a power-of-two byte count: 0 gives 0, 1 gives 1, 2 gives 2, 3 gives 4
        /// and 4 gives 8. Codes 5 to 7 give 0, so no payload is expected for them.
        /// </summary>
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
                    return 0;
            }
        }
    }

    class Encoder
    {
    }


}
