/*
 * Messages enter a bounded queue through incoming and leave through the iSender members.
 * IsReadyToSend gates sending, popTxData writes the head message without removing it and sets
 * wait_reply, and reply removes it on success, so at most one message is in flight. command and
 * tick change the started, closed and ping_timer state that these checks read.
 */
using System.Collections.Generic;
using Tormeno.Net.Libs;

namespace Tormeno.Net.Service.Publisher.Server
{
    /// <summary>
    /// The delivery half of a subscription: messages of the feed that pass the topics filter wait
    /// in the transmit queue (the oldest is dropped when it is full) and go out one at a time
    /// once the subscription is started; a message leaves the queue when its event is confirmed.
    /// A subscription without a ping for ping_timeout seconds unsubscribes itself.
    /// </summary>
    public partial class PublisherSubscription : iSender
    {
        public const int DefaultTxQueueCapacity = 32;

        private readonly Queue<iMessage> queue = new Queue<iMessage>();
        private bool started, closed, wait_reply;
        private int ping_timer;

        public bool Started { get { return started; } }
        public bool Closed { get { return closed; } }

        /// <summary>
        /// A tx_queue_capacity of 0 selects the default of 32.
        /// </summary>
        private int Capacity { get { return Options.tx_queue_capacity == 0 ? DefaultTxQueueCapacity : Options.tx_queue_capacity; } }

        public void incoming(iMessage msg)
        {
            if (closed || msg == null) return;
            // A filter of 0 passes every message; otherwise the message needs at least one topic
            // bit in common with it, e.g. filter 0x6 passes topics 0x2 but not 0x1.
            if (Options.topics_filter != 0 && (msg.Topics & Options.topics_filter) == 0) return;
            // When full, the oldest message is removed before the new one is added, so the count
            // never exceeds Capacity and Dropped counts each loss.
            if (queue.Count >= Capacity)
            {
                queue.Dequeue();
                ((StatusImpl)Status).Dropped++;
            }
            queue.Enqueue(msg);
            ((StatusImpl)Status).Length = (uint)queue.Count;
        }

        public eRC command(eCommand cmd, int arg)
        {
            // Once Unsubscribe has run, every command, including Ping and Start, answers
            // UnknownHandle.
            if (closed) return eRC.UnknownHandle;
            switch (cmd)
            {
                case eCommand.Ping:
                    ping_timer = 0;
                    return eRC.Ok;
                case eCommand.Start:
                    started = true;
                    ping_timer = 0;
                    return eRC.Ok;
                case eCommand.Unsubscribe:
                    closed = true;
                    queue.Clear();
                    ((StatusImpl)Status).Length = 0;
                    return eRC.Ok;
                // Rewind only sets Position to arg; the queue itself is not touched.
                case eCommand.Rewind:
                    ((StatusImpl)Status).Position = (uint)arg;
                    return eRC.Ok;
                case eCommand.ClearTxQueue:
                    queue.Clear();
                    ((StatusImpl)Status).Length = 0;
                    return eRC.Ok;
                case eCommand.ClearAllFilter:
                    Options.topics_filter = 0;
                    return eRC.Ok;
                default:
                    return eRC.UnsuporedCommand;
            }
        }

        public void tick(int dt)
        {
            if (closed || Options.ping_timeout == 0) return;
            ping_timer += dt;
            // dt accumulates as milliseconds against a timeout in seconds: with ping_timeout 14
            // the subscription closes once more than 14000 ms pass without a Ping or Start.
            if (ping_timer > Options.ping_timeout * 1000)
                command(eCommand.Unsubscribe, 0);
        }

        bool iSender.IsReadyToSend
        {
            get { return started && !closed && !wait_reply && queue.Count != 0 && SubscriptorAddress != null; }
        }

        bool iSender.popTxData(iSerialStream dst, out int packet_id)
        {
            // packet_id is the current Position even when false is returned; the head stays queued
            // until reply removes it.
            packet_id = (int)Status.Position;
            if (queue.Count == 0) return false;
            queue.Peek().save(dst);
            wait_reply = true;
            return true;
        }

        void iSender.reply(ResultCode rc)
        {
            wait_reply = false;
            // wait_reply is cleared on any result, so after a failed reply the same head message
            // is sent again.
            if (!rc.Ok || queue.Count == 0) return;
            queue.Dequeue();
            ((StatusImpl)Status).Position++;
            ((StatusImpl)Status).Length = (uint)queue.Count;
        }
    }
}
