using System;
using System.Collections.Generic;
using Tormeno.Net.Libs;

namespace Tormeno.Net.Service.Push.Server
{
    /// <summary>
    /// Options of a feed; timeouts are in seconds.
    /// </summary>
    public class FeedOption
    {
        public int CloseOfflineSubscriptionTimeout { get; set; } = 30;
        public int PingTimeout { get; set; } = 14;
        /// <summary>
        /// Messages kept for the slowest subscriber.
        /// </summary>
        public int TxQueueCapacity { get; set; } = 64;
        /// <summary>
        /// Subscribers a feed takes at most.
        /// </summary>
        public int SubscriptionsLimit { get; set; } = 16;
    }

    /// <summary>
    /// Queue of published messages read by several readers, each at its own position; a message
    /// is dropped once every reader has passed it (or, when full, the oldest is dropped).
    /// </summary>
    public class TxQueue
    {
        private readonly List<byte[]> items = new List<byte[]>();
        private readonly int capacity;
        private long first_id;                         // id of items[0]
        private readonly Dictionary<int, long> readers = new Dictionary<int, long>();
        private readonly int readers_limit;
        private int next_reader;

        public TxQueue(int capacity, int readers_limit)
        {
            this.capacity = capacity < 1 ? 1 : capacity;
            this.readers_limit = readers_limit;
        }

        public int Dropped { get; private set; }

        public bool tryAddReader(out int handle)
        {
            handle = Int32.MinValue;
            if (readers.Count >= readers_limit) return false;
            handle = ++next_reader;
            readers.Add(handle, first_id + items.Count);
            return true;
        }

        public void removeReader(int handle)
        {
            readers.Remove(handle);
            trim();
        }

        public void push(byte[] data)
        {
            if (items.Count >= capacity)
            {
                items.RemoveAt(0);
                first_id++;
                Dropped++;
            }
            items.Add(data);
        }

        /// <summary>
        /// The reader's next message (it stays queued until commit); null when none is waiting.
        /// </summary>
        public byte[] peek(int handle, int offset = 0)
        {
            long pos;
            if (!readers.TryGetValue(handle, out pos)) return null;
            if (pos < first_id) pos = first_id;
            long i = pos - first_id + offset;
            return i < items.Count ? items[(int)i] : null;
        }

        /// <summary>
        /// Moves the reader past count messages.
        /// </summary>
        public void commit(int handle, int count)
        {
            long pos;
            if (!readers.TryGetValue(handle, out pos)) return;
            if (pos < first_id) pos = first_id;
            readers[handle] = Math.Min(pos + count, first_id + items.Count);
            trim();
        }

        private void trim()
        {
            long min = first_id + items.Count;
            foreach (var p in readers.Values) if (p < min) min = p;
            while (first_id < min && items.Count > 0)
            {
                items.RemoveAt(0);
                first_id++;
            }
        }
    }

    /// <summary>
    /// A feed of the push service: what tryPub publishes goes to each subscription's queue
    /// reader; complete ends the feed (subscribers get the EOF signal).
    /// </summary>
    public class Feed : iFeed
    {
        private readonly List<ServerSubscription> subscriptions = new List<ServerSubscription>();

        public Feed(PushPublisherService publisher, int id, FeedOption option = null)
        {
            Publisher = publisher;
            ID = id;
            Option = option ?? new FeedOption();
            TxQueue = new TxQueue(Option.TxQueueCapacity, Option.SubscriptionsLimit);
        }

        public PushPublisherService Publisher { get; }
        public int ID { get; }
        public FeedOption Option { get; }
        public TxQueue TxQueue { get; }
        public IReadOnlyList<ServerSubscription> Subscriptions { get { return subscriptions; } }

        /// <summary>
        /// Closed feeds (complete) take no more messages.
        /// </summary>
        public bool Zombie { get; private set; }

        public eSubscriptionCloseReason? CloseReason { get; private set; }

        public event Action<iFeed, ServerSubscription, eFeedEvent> onEvent;

        public bool tryPub(byte[] data)
        {
            if (Zombie || data == null || data.Length > ServerSubscription.cMaxMessageLength) return false;
            TxQueue.push(data);
            return true;
        }

        public void complete(eSubscriptionCloseReason reason = eSubscriptionCloseReason.Eof)
        {
            Zombie = true;
            CloseReason = reason;
        }

        public ServerSubscription subscribe(int psw, iNetAddress addr)
        {
            var s = new ServerSubscription(this, psw, addr);
            subscriptions.Add(s);
            onEvent?.Invoke(this, s, eFeedEvent.Subscribe);
            return s;
        }

        public void unsubscribe(ServerSubscription s, int arg)
        {
            if (!subscriptions.Remove(s)) return;
            s.Dispose();
            Publisher._removeSubscription(s);
            onEvent?.Invoke(this, s, eFeedEvent.Unsubscribe);
        }

        internal void _event(ServerSubscription s, eFeedEvent e)
        {
            onEvent?.Invoke(this, s, e);
        }

        public void Dispose()
        {
            foreach (var s in subscriptions.ToArray()) unsubscribe(s, 0);
            Zombie = true;
        }
    }
}
