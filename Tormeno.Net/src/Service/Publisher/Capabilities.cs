/*
 * Holds a publisher service's status figures: service version, the subscription limit and how many
 * subscriptions there are, the feed count, the published, dropped and queued message counters, and
 * an extension block.
 */
using Tormeno.Net.Desc;

namespace Tormeno.Net.Service.Publisher
{
    public class Capabilities
    {
        public ushort service_version;
        public ushort max_subscriptions, subscriptions_count;
        public ushort feeds_count;
        public uint messages_published;
        public uint messages_dropped;
        public uint message_queued;
        public CapsExtension ext;
        public void save(Instance inst){}
        public void load(Instance inst){}
    }
}
