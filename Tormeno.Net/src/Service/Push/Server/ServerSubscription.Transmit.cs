using System;
using System.Collections.Generic;

namespace Tormeno.Net.Service.Push.Server
{
    /// <summary>
    /// The transmit half: one "push" event at a time carries as many queued messages as fit
    /// (each as a length byte and its bytes), or a signal (ping, EOF); the messages leave the
    /// queue when the event is confirmed, otherwise they go again.
    /// </summary>
    public partial class ServerSubscription
    {
        private bool wait_reply, ping_pending, pong_pending, eof_sent;
        private int in_flight_count;

        public float Priority { get; set; } = 1;

        public bool IsReadyToSend
        {
            get
            {
                if (wait_reply || tx_que_handle == Int32.MinValue) return false;
                if (ping_pending || pong_pending) return true;
                if (host.TxQueue.peek(tx_que_handle) != null) return true;
                return host.Zombie && !eof_sent;
            }
        }

        public bool send(iTransmiter tr)
        {
            if (!IsReadyToSend) return false;
            var data = new List<byte>(cMaxMessageLength + 1);
            int count = 0;
            if (ping_pending) { data.Add((byte)eSignals.Ping); ping_pending = false; }
            if (pong_pending) { data.Add((byte)eSignals.Pong); pong_pending = false; }
            byte[] msg;
            while ((msg = host.TxQueue.peek(tx_que_handle, count)) != null && data.Count + 1 + msg.Length <= cMaxMessageLength)
            {
                data.Add((byte)msg.Length);
                data.AddRange(msg);
                count++;
            }
            if (count == 0 && host.Zombie && !eof_sent && host.TxQueue.peek(tx_que_handle) == null)
            {
                data.Add(host.CloseReason == eSubscriptionCloseReason.Eof ? (byte)eSignals.EOF : (byte)eSignals.Closed);
                eof_sent = true;
            }
            if (data.Count == 0) return false;
            in_flight_count = count;
            wait_reply = true;
            tr.transmit(this, ++mid_counter, data.ToArray());
            host._event(this, eFeedEvent.Sended);
            return true;
        }

        /// <summary>
        /// Called for the reply to the last event: a delivered event lets its messages go.
        /// </summary>
        private void replied(ResultCode rc)
        {
            wait_reply = false;
            if (rc.Ok)
            {
                host.TxQueue.commit(tx_que_handle, in_flight_count);
                host._event(this, eFeedEvent.Acked);
            }
            in_flight_count = 0;
        }
    }
}
