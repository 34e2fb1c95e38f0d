/*
 * Takes a one-time snapshot of pipeline directions: a DirectionStat reads one direction's plugged
 * state and its transmit, receive and channel-drop counters when it is built, and HubStatistic
 * holds an array of these.
 */
using Tormeno.Net.Pipeline;

namespace ElbeBex.UrbNet
{
    public class HubStatistic
    {
        /// <summary>
        /// PacketTracerService fills this by direction id, and ids that have no direction stay
        /// null.
        /// </summary>
        public DirectionStat[] Dirs { get; set; }
    }

    public class DirectionStat
    {
        public DirectionStat(iPipeline dir, int direction)
        {
            Direction = direction;
            // Any state other than Unpluged counts as plugged.
            IsPluged = dir.State != eState.Unpluged;
            TxPkt = dir.Stats[Statistics.Value.TxPacket];
            RxPkt = dir.Stats[Statistics.Value.RxPacket];
            DropPkt = dir.Stats[Statistics.Value.ChannelPacketDroped];
        }

        public long DropPkt { get; set; }

        public bool IsPluged { get; private set; }

        public long TxPkt { get; set; }

        public int Direction { get; set; }

        public long RxPkt { get; set; }
    }
}
