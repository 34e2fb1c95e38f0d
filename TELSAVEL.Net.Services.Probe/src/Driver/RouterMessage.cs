/*
 * Defines the routed probe message, a fixed header plus a payload of at most 255 bytes, and its
 * layout on a serial stream. load and save use the same field order, so a message that is saved
 * and then loaded keeps its values. IncomingMessage adds where and when a received message came
 * from. MessageHash gives a cached value over every header field and the payload.
 */
namespace TELSAVEL.Net.Services.Probe.Driver
{
    using Tormeno.Net;
    using Tormeno.Net.Desc;
    using Tormeno.Net.Libs;
    using System;

    public class Message
    {
        public UInt16 VID { get; private set; }
        public UInt32 SN { get; private set; }
        public UInt16 ProbeID { get; private set; }
        public UInt32 MessageTags { get; private set; }
        public UInt32 ProbeTags { get; private set; }
        public UInt32 Topics { get; private set; }
        public UInt64 Time { get; private set; }
        public byte[] Data { get; private set; }

        /// <summary>
        /// The argument order here differs from the wire order: ptag comes before mtag, while load
        /// and save put MessageTags before ProbeTags.
        /// </summary>
        public void init(UInt16 vid, UInt32 sn, UInt64 time, UInt16 pid, UInt32 ptag, UInt32 mtag, UInt32 topic, byte[] data)
        {
            VID = vid;
            SN = sn;
            Time = time;
            ProbeID = pid;
            ProbeTags = ptag;
            MessageTags = mtag;
            Topics = topic;
            Data = data;
        }

        /// <summary>
        /// The header takes 29 bytes (2+4+8+2+4+4+4, plus one length byte) before the payload.
        /// </summary>
        public bool load(SerialStream st)
        {
            VID = st.pop_ushort();
            SN = st.pop_uint();
            Time = st.pop_ulong();
            ProbeID = st.pop_ushort();
            MessageTags = st.pop_uint();
            ProbeTags = st.pop_uint();
            Topics = st.pop_uint();

            int dlen = (int)st.pop_byte();
            Data = new byte[dlen];
            // Returns false when the stream delivers fewer bytes than the length byte announced;
            // the header fields already read stay set.
            return dlen == st.read(Data, 0, dlen);
        }

        public bool save(SerialStream st)
        {
            if (Data != null && Data.Length > 255) return false;
            st.push_ushort(VID);
            st.push_uint(SN);
            st.push_ulong(Time);
            st.push_ushort(ProbeID);
            st.push_uint(MessageTags);
            st.push_uint(ProbeTags);
            st.push_uint(Topics);
            
            // The length is cast to byte; a payload longer than 255 bytes was rejected above
            // before anything was written.
            st.push_byte(Data == null ? (byte)0 : (byte)Data.Length);
            // A null payload is written as length 0 with no bytes after it, so it loads back as an
            // empty array rather than null.
            if(Data!=null)
            {
                st.write(Data, 0 , Data.Length);
            }
            return true;
        }

        /// <summary>
        /// Bit 4 of the probe tags (PROBE.ProbeTags.relative_time, above the four bits of the
        /// probe kind): Time is a duration rather than an absolute time.
        /// </summary>
        public const UInt32 cRelativeTimeTag = 1U << 4;

        public bool getRelativeTimeTag()
        {
            return (ProbeTags & cRelativeTimeTag) != 0;
        }

        private UInt64 hash = 0;
        public UInt64 MessageHash
        {
            get
            {
                // Zero marks the hash as not yet computed. Once computed it is kept, so calling
                // init or load afterwards leaves the old value in place.
                if(hash != 0) return hash;
                var h = new Hash();
                h.add((int)VID);
                h.add((long)SN);
                h.add((int)ProbeID);
                h.add((long)ProbeTags);
                h.add((double)Time);
                h.add((long)MessageTags);
                h.add((long)Topics);
                if (Data != null)
                {
                    foreach (var i in Data) h.add(i);
                }
                hash = h.Value;
                return hash;
            }
        }
    }

    public class IncomingMessage : Message
    {
        public IncomingMessage(int sender_vid, NetPath sender_path, int frame_id)
        {
            SenderVid = sender_vid;
            SenderPath = sender_path;
            TransportFrameID = frame_id;
            // RecvTime is taken when the object is constructed, not when load runs.
            RecvTime = Tormeno.Net.Libs.Clock.now;
        }

        public DateTime RecvTime { get; private set; }
        public NetPath SenderPath { get; private set; }
        public int SenderVid { get; private set; }
        public int TransportFrameID { get; private set; }
    }

}
