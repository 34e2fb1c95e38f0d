/*
 * Keeps feeds by id and a flat list of all subscriptions across them, which grows from each feed's
 * Subscribe event and shrinks through _removeSubscription, and drives those subscriptions from the
 * global ticker. The constructor installs the driver on the host and hooks the ticker; Dispose
 * unhooks it before disposing feeds and the driver.
 */
using System;
using System.Collections.Generic;

namespace Tormeno.Net.Service.Push.Server
{
    /// <summary>
    /// The push service of a device: its feeds, the PUSH interface driver (installed on the host
    /// device) and, each tick, the subscriptions' transmission through that driver.
    /// </summary>
    public class PushPublisherService : IDisposable
    {
        private readonly Dictionary<int, Feed> feeds = new Dictionary<int, Feed>();
        private readonly List<ServerSubscription> subscriptions = new List<ServerSubscription>();
        private int subscription_id;

        public PushPublisherService(iVirtualDevice host)
        {
            Host = host;
            ServiceStatus = new ServiceStatus();
            Driver = new PublisherDriver(this);
            host.Drivers.install(Driver);
            NetManager.Instance.Ticker.TickEvent += tick;
        }

        public iVirtualDevice Host { get; }
        public PublisherDriver Driver { get; }
        public ServiceStatus ServiceStatus { get; }

        /// <summary>
        /// Counters of what was sent (the service status record).
        /// </summary>
        public ServiceStatus Stat { get { return ServiceStatus; } }

        public Feed createFeed(int id, FeedOption option = null)
        {
            var f = new Feed(this, id, option);
            // Dictionary.Add throws on a duplicate id, so such a feed is never registered, hooked
            // or counted.
            feeds.Add(id, f);
            f.onEvent += onFeedEvent;
            ServiceStatus.online_feeds = (ushort)feeds.Count;
            return f;
        }

        public iFeed getFeed(int id)
        {
            Feed f;
            return feeds.TryGetValue(id, out f) ? f : null;
        }

        public int _generateSubscriptionID()
        {
            // Ids start at 1 and only grow; nothing here reuses them.
            return ++subscription_id;
        }

        internal void _removeSubscription(ServerSubscription s)
        {
            subscriptions.Remove(s);
            Driver.removeSubscription(s.SubscriptionHandle);
            ServiceStatus.online_subscription = (ushort)subscriptions.Count;
        }

        private void onFeedEvent(iFeed feed, ServerSubscription s, eFeedEvent e)
        {
            // Only Subscribe is handled here; removal arrives through Feed.unsubscribe calling
            // _removeSubscription.
            if (e == eFeedEvent.Subscribe)
            {
                subscriptions.Add(s);
                ServiceStatus.online_subscription = (ushort)subscriptions.Count;
            }
        }

        private void tick(int dt)
        {
            // A tick with dt 0 does nothing.
            if (dt == 0) return;
            // The loop walks a copy because unsubscribe removes entries from subscriptions during
            // the walk.
            foreach (var s in subscriptions.ToArray())
            {
                s.tick(dt);
                // A subscription whose link is offline after its tick is unsubscribed and not sent
                // to.
                if (!s.Link.Online)
                {
                    (s.Feed as Feed).unsubscribe(s, 0);
                    continue;
                }
                s.send(Driver);
            }
        }

        public void Dispose()
        {
            NetManager.Instance.Ticker.TickEvent -= tick;
            // Disposing a feed unsubscribes each of its subscriptions, removing them from the list
            // and from the driver.
            foreach (var f in feeds.Values) f.Dispose();
            feeds.Clear();
            (Driver as IDisposable).Dispose();
        }
    }
}
