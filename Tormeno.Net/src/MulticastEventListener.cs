/*
 * Turns multicast packets arriving at a virtual device into decoded events and hands them to
 * registered filters. The constructor attaches income to the host point's MulticastListener and
 * creates an echo subscriber. income drops broadcasts unless broadcast listening is on, echo
 * packets whose echo id is not subscribed, and packets without an Event URB; it then builds one
 * Event and passes it to every filter. Broadcast listening is a plain flag that both
 * ListeningBroadcast and the subscribe/unsubscribe pair switch, while echo subscriptions live in
 * the echo subscriber. Dispose clears the filters, disposes the echo subscriber and detaches the
 * handler.
 */
using System;
using Tormeno.Net.Desc;
using Tormeno.Net.Gears;
using Tormeno.Net.Gears.Filter;
using Tormeno.Net.Libs;

namespace Tormeno.Net
{
    public class MulticastEventListener : IDisposable
    {
        /// <summary>
        /// host must be non-null with Echo and Point available; the handler attached here stays
        /// attached until Dispose.
        /// </summary>
        public MulticastEventListener(iVirtualDevice host)
        {
            Host = host;
            this.echo = host.Echo.createSubscriber();
            host.Point.MulticastListener += income;
        }

        /// <summary>
        /// Snapshot of one event packet, decoded against the device library when it is built, so
        /// receivers never touch the packet itself.
        /// </summary>
        public class Event
        {
            public Event(iDeviceLibrary lib, iPacket pkt)
            {
                Broadcast = pkt.TRN().Cmd == Pkt.eTransportCommand.Broadcast;
                // -1 marks a packet that did not come through an echo channel, for example a
                // broadcast.
                EchoID = pkt.TRN().Cmd == Pkt.eTransportCommand.Echo ? pkt.TRN().EchoID : -1;
                // Cloned so the event keeps its own return path even if the packet's path object
                // changes later.
                Backpath = pkt.TRN().BPath.clone();
                VID = pkt.URB().DeviceID;
                Description = lib.getEvent(VID, pkt.URB().InterfaceID, pkt.URB().ElementID);
                Desc.Tuple args;
                // Arguments are decoded with the data factory of the packet's interface; a
                // decoding failure throws out of the constructor, and income catches and logs it.
                Pkt.OuroborosFrameStuff.loadEventArgs(pkt.URB(), lib.getCommonDataFactory(pkt.URB().InterfaceID), out args);
                Args = args;
            }

            public bool Broadcast { get; private set; }
            public int EchoID { get; private set; }
            public NetPath Backpath { get; private set; }
            public int VID { get; private set; }
            public iEvent Description { get; private set; }
            public Desc.Tuple Args { get; private set; }
        }

        public iVirtualDevice Host { get; private set; }
        private Proto.iEchoSubscriber echo;

        /// <summary>
        /// Passes straight through to the echo subscriber, so reads and writes act on the same set
        /// that income checks with isSubscribed.
        /// </summary>
        public ushort ListeningEchoMap { get { return echo.EchoMap; } set { echo.EchoMap = value; } }

        private bool broadcast = false;
        public bool ListeningBroadcast
        {
            get
            {
                return broadcast;
            }
            set
            {
                broadcast = value;
            }
        }

        private SubscriptionList<Filter<Event>> filters = new SubscriptionList<Filter<Event>>();

        /// <summary>
        /// Both arguments are required; the returned handle comes from the subscription list and is
        /// the caller's hold on this filter.
        /// </summary>
        public IDisposable addFilter(iCondition<Event> cond, Action<Event> receiver)
        {
            if (cond == null)
            {
                throw new NullReferenceException("cond");
            }
            if (receiver == null)
            {
                throw new NullReferenceException("receiver");
            }

            var f = new Filter<Event>(cond, receiver);

            return filters.subscribe(f);
        }

        void income(iPacket pkt)
        {
            // Packets with any other transport command pass both of these checks.
            if( (pkt.TRN().Cmd == Pkt.eTransportCommand.Broadcast) && !broadcast)
            {
                return;
            }
            if ((pkt.TRN().Cmd == Pkt.eTransportCommand.Echo) && !echo.isSubscribed(pkt.TRN().EchoID))
            {
                return;
            }
            if( (pkt.URB() == null) || pkt.URB().Empty)
            {
                return;
            }
            if(pkt.URB().Cmd != Pkt.eURBCommand.Event)
            {
                return;
            }
            // Any exception thrown while building the event or running a receiver is written to
            // the device's log. One failing receiver does not stop delivery to the filters after it.
            Event e;
            try
            {
                e = new Event( Host.Net.Library, pkt);
            }
            catch (Exception ex)
            {
                Host.Logger.write(this, eLogType.Error, ex.ToString());
                return;
            }
            foreach(var flt in filters)
            {
                try
                {
                    flt.filter(e);
                }
                catch (Exception ex)
                {
                    Host.Logger.write(this, eLogType.Error, ex.ToString());
                }
            }
        }

        public void Dispose()
        {
            filters.clear();
            echo.Dispose();
            Host.Point.MulticastListener -= income;
        }

        public void subscribeEcho(int echo_id)
        {
            echo.subscribe(echo_id);
        }

        public void unsubscribeEcho(int echo_id)
        {
            echo.unsubscribe(echo_id);
        }

        public void subscribeBroadcast()
        {
            broadcast = true;
        }

        public void unsubscribeFromBroadcast()
        {
            broadcast = false;
        }
    }
}
