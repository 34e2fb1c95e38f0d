/*
 * Extension methods that reach a packet's frames and build derived packets; each casts the iPacket
 * to Packet, so any other implementation throws InvalidCastException. The PID helpers mark the
 * channel frame non-empty before setting its PID.
 */
using Tormeno.Net.Libs;
using Tormeno.Net.Pkt;

namespace Tormeno.Net
{
    public static class PacketStuff
    {
        public static ushort getPID(this iPacket self)
        {
            return ((Packet)self).CHN.PID;
        }

        public static void copyPIDFrom(this iPacket self, iPacket src)
        {
            var chn = ((Packet)self).CHN;
            chn.Empty = false;
            chn.PID = src.getPID();
        }

        public static void generatePID(this iPacket self)
        {
            var chn = ((Packet)self).CHN;
            chn.Empty = false;
            chn.PID = PIDFactory.generatePID();
        }

        public static bool isHiPriority(this iPacket self)
        {
            var trn = ((Packet)self).TRN;
            if (trn == null || trn.Empty) return false;
            return trn.HiPriority;
        }

        public static ChannelFrame CHN(this iPacket self)
        {
            return ((Packet)self).CHN;
        }

        public static TransportFrame TRN(this iPacket self)
        {
            return ((Packet)self).TRN;
        }

        public static OuroborosFrame URB(this iPacket self)
        {
            return ((Packet)self).URB;
        }

        /// <summary>
        /// Returns null when the packet is tagged SkipConfirmation, when its transport frame says
        /// no confirmation is needed (it is told whether code is nonzero), or when confirm fails;
        /// otherwise the new packet carries the original PID.
        /// </summary>
        public static Packet createConfirmation(this iPacket self, eTransportResultCode code)
        {
            if (self.Tags.contains(ePacketTags.SkipConfirmation)) return null;

            var self_ = ((Packet)self);
            if (!self_.TRN.isConfirmationRequired(code != 0)) return null;
            var conf = new Packet();
            conf.CHN.Empty = false;
            conf.CHN.PID = self_.CHN.PID;
            if (!conf.TRN.confirm(self_.TRN, code)) return null;
            return conf;
        }

        /// <summary>
        /// Clones the packet and turns the copy's transport and Ouroboros frames into a reply in
        /// place; null if either conversion refuses.
        /// </summary>
        public static Packet createReply(this iPacket self, eURBResultCode code)
        {
            var reply = (Packet)self.clone();
            if (!reply.TRN.tryConvertToReply()) return null;
            if (!reply.URB.tryConvertToReply(code)) return null;
            return reply;
        }
    }
}
