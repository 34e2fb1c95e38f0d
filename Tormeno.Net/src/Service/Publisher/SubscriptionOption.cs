/*
 * Per-subscription settings for a publisher: where to start, a topic filter, priority and timing
 * values, message and traffic limits, and transmit queue capacity.
 */
namespace Tormeno.Net.Service.Publisher
{
    public class SubscriptionOption
    {
        public uint start_position;
        public uint topics_filter;
        public byte priority, ping_timeout, traffic_limit;
        public ushort message_limit;
        public ushort tx_queue_capacity;
        public ushort drop_timeout;
    }
}
