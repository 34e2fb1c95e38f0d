/*
 * Pushes queued data from a list of senders out through one event request, pacing sends with a
 * Shaper and capping how many remain unacknowledged. Each tick advances the shaper and then sends
 * repeatedly until send refuses. Each send picks a ready sender at random, weighted by priority,
 * pulls its next packet into the request's data argument and sends it with the sender as tag. The
 * reply, fail and timeout callbacks read that tag back, lower the outstanding count and pass the
 * result to the sender.
 */
using Tormeno.Net.Desc;
using Tormeno.Net.FrontEnd;
using Tormeno.Net.Libs;
using System;
using System.Collections.Generic;

namespace Tormeno.Net.Service.Publisher.Server
{
    public class Transmitter : iSyncObject, iReplyReceiver<iEventRequest>
    {
        public Transmitter(IReadOnlyList<iSender> feeders, iEventRequest driver = null)
        {
            Feeders = feeders;
            NetDriver = driver;
            AsyncTxQueueDepth = 10;
            // Setting MessagePesSecond overwrites the threshold the shaper was built with.
            MessagePesSecond = 20;
        }

        public IReadOnlyList<iSender> Feeders { get; }

        public iEventRequest NetDriver { get; set; }

        public int AsyncTxQueueDepth { get; set; }

        private readonly Shaper shaper = new Shaper(10, 10, 100);
        public int MessagePesSecond
        {
            get
            {
                return shaper.Thresold;
            }
            set
            {
                shaper.Thresold = value;
            }
        }

        public bool Mute { get; set; }

        public void tick(int dt)
        {
            shaper.tick(dt);
            while (send())
            {
                shaper.mark(1);
            }
        }

        /// <summary>
        /// Sends still waiting for reply, fail or timeout; send stops once this reaches
        /// AsyncTxQueueDepth.
        /// </summary>
        private int wait_ack_count;

        private bool send()
        {
            if (Mute)// режим, при котором не происходит реальной отправки. Только состояние SENT, для закрытых публикаций
            {
                return false;
            }

            if (NetDriver == null)
            {
                return false;
            }

            if (wait_ack_count >= AsyncTxQueueDepth)
            {
                return false;
            }

            if (shaper.Restriction)
                return false;

            var sender = selectSender(Feeders);

            if (sender == null)
                return false;

            // The data stream of the single NetDriver request is cleared and reused for every
            // packet; a sender with nothing to pop ends sending for this tick.
            iSerialStream data = (NetDriver.Args["data"] as VariantInstance).VariantValue;
            data.clear();
            int packet_id;
            if (!sender.popTxData(data, out packet_id))
                return false;
          
            NetDriver.Args["h"].Value = sender.Handle;
            NetDriver.Args["mid"].Value = packet_id;
            NetDriver.Address = sender.Address;
            NetDriver.OnComplete = this;
            NetDriver.send(sender);
            wait_ack_count++;
            return true;
        }

        private readonly List<iSender> roulette = new List<iSender>(32);
        private readonly Random rnd = new Random((int)DateTime.Now.Ticks);

        /// <summary>
        /// Each ready sender gets weight Priority+1. Example: priorities 0 and 2 give weights 1 and
        /// 3, limit 4; rnd.Next(4)+1 is 1..4, so 1 picks the first and 2..4 the second. With no
        /// ready sender, limit is 0, v is 1 and null is returned.
        /// </summary>
        private iSender selectSender(IReadOnlyList<iSender> list)
        {
            roulette.Clear();
            int limit = 0;
            foreach (var i in list)
            {
                if (i.IsReadyToSend)
                {
                    limit += i.Priority + 1;
                    roulette.Add(i);
                }
            }
            int v = rnd.Next(limit) + 1;
            foreach (var i in roulette)
            {
                v -= i.Priority + 1;
                if (v <= 0)
                    return i;
            }
            return null;
        }

        /// <summary>
        /// Runs once per finished send through the callbacks below, which recover the sender from
        /// the request tag.
        /// </summary>
        private void reply(iSender sender, ResultCode rc)
        {
            wait_ack_count--;
            sender.reply(rc);
        }

        /// <summary>
        /// Обработчик успешного Event вызова.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="ret_value"></param>
        /// <param name="sender_vid"></param>
        /// <param name="reply_backpath"></param>
        /// <param name="tag"></param>
        void iReplyReceiver<iEventRequest>.reply(iEventRequest request, Desc.Instance ret_value, int sender_vid, NetPath reply_backpath, object tag)
        {
            reply(tag as iSender, new ResultCode(eNetResult.Ok));
        }

        bool iReplyReceiver<iEventRequest>.delivery(iEventRequest request, NetPath backpath, object tag)
        {
            return true;// not interesting
        }

        /// <summary>
        /// Обработчик фатального отказа в выполнении Event вызова.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="side"></param>
        /// <param name="rc"></param>
        /// <param name="backpath"></param>
        /// <param name="tag"></param>
        void iReplyReceiver<iEventRequest>.fail(iEventRequest request, eErrorSide side, ResultCode rc, NetPath backpath, object tag)
        {
            reply(tag as iSender, rc);
        }

        /// <summary>
        /// Обработчик таймаута Event вызова.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="tag"></param>
        /// <returns></returns>
        int iReplyReceiver<iEventRequest>.timeout(iEventRequest request, object tag)
        {
            reply(tag as iSender, new ResultCode(eNetResult.Timeout));
            return 0;
        }

    }
}
