/*
 * Holds a push service's version, limits and traffic counters, and copies all eight fields to and
 * from an Instance's Value.
 */
using System;
using Tormeno.Net.Desc;

namespace Tormeno.Net.Service.Push
{
    public class ServiceStatus
    {
        public byte version;
        public UInt16 feeds_limit;
        public UInt16 subscription_limit;
        public UInt16 online_feeds;
        public UInt16 online_subscription;
        public UInt32 packet_sended;
        public UInt32 bytes_sended;
        public UInt32 message_dropped;

        /// <summary>
        /// Limits start at 65535, the largest UInt16; online counts and traffic counters stay at
        /// zero.
        /// </summary>
        public ServiceStatus()
        {
            version = 1;
            feeds_limit = UInt16.MaxValue;
            subscription_limit = UInt16.MaxValue;
        }
        /// <summary>
        /// Writes each field into inst.Value under the same name; a new field must be added here
        /// and in load to survive a round trip.
        /// </summary>
        public void save(Instance inst)
        {
            inst.Value.version = version;
            inst.Value.feeds_limit = feeds_limit;
            inst.Value.subscription_limit = subscription_limit;
            inst.Value.online_feeds = online_feeds;
            inst.Value.online_subscription = online_subscription;
            inst.Value.packet_sended = packet_sended;
            inst.Value.bytes_sended = bytes_sended;
            inst.Value.message_dropped = message_dropped;
        }
        /// <summary>
        /// Overwrites every field, version included, so the constructor's defaults do not survive a
        /// load.
        /// </summary>
        public void load(Instance inst)
        {
            version = inst.Value.version;
            feeds_limit = inst.Value.feeds_limit;
            subscription_limit = inst.Value.subscription_limit;
            online_feeds = inst.Value.online_feeds;
            online_subscription = inst.Value.online_subscription;
            packet_sended = inst.Value.packet_sended;
            bytes_sended = inst.Value.bytes_sended;
            message_dropped = inst.Value.message_dropped;
        }
    }
}
