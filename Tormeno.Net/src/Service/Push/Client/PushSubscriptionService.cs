/*
 * Owns every client push subscription on one virtual device. It creates the driver, keeps the
 * shared default configuration and hooks the device's network tick, then calls tick on each
 * subscription. subscribe creates and registers a subscription. Incoming push data from the driver
 * is matched to a subscription by handle, id and address. Removal goes through unsubscribe, which
 * both disposes the subscription and drops it from the list.
 */
using System;
using System.Collections.Generic;
using Tormeno.Net.Desc;
using Tormeno.Net.Libs;
using Tormeno.Net.Log;

namespace Tormeno.Net.Service.Push.Client {

    public class PushSubscriptionService : IDisposable, iLogger
    {
        /// <summary>
        /// Equals 230. Leading bytes of 0..230 are payload lengths, and the values above it are
        /// left for control signals such as 0xFC to 0xFF.
        /// </summary>
        public const int cMaxMessageDataLength = 0xFF - 0x19; // see std. documentation .../../Push_ru.txt

        private List<ClientSubscription> subscriptions = new List<ClientSubscription>();

        public PushSubscriptionService(iVirtualDevice host_device)
        {
            Logger = new LogNode(null, "PushSubscriptionService");
            Driver = new PushClientDriver(this, host_device);
            CommonConf = new ClientSubscriptionConf();
            // Subscriptions advance only through this device tick handler.
            host_device.Net.onTick += tick;
        }

        public PushClientDriver Driver { get; private set; }

        public ClientSubscriptionConf CommonConf { get; private set; }

        public iClientSubscription subscribe(iNetAddress addr, int vid, int feed_id, iSubscriptionReceiver receiver, ClientSubscriptionConf cfg = null)
        {
            // Without cfg, the subscription gets its own copy of CommonConf, so later changes to
            // CommonConf do not reach it.
            var s = new ClientSubscription(this, addr, vid, feed_id, cfg ?? new ClientSubscriptionConf(CommonConf)) {Listener = receiver};
            subscriptions.Add(s);
            return s;
        }

        public void unsubscribe(iClientSubscription s)
        {
            // Disposing a subscription calls back into this method, and the second Dispose returns
            // at once because its Service is already cleared.
            s.Dispose();
            subscriptions.Remove(s as ClientSubscription);
        }

        public void Dispose()
        {
            // A null Driver marks the service as already disposed. Each subscription's Dispose
            // removes it from the list through unsubscribe, so the loop empties the list from the
            // end.
            if (Driver == null) return;
            while(subscriptions.Count > 0) subscriptions[subscriptions.Count - 1].Dispose();
            Driver.Device.Net.onTick -= tick;
            Driver.Dispose();
            Driver = null;
        }

        public void _incoming(iNetAddress addr, int vid, int handle, int mid, Desc.VariantInstance data)
        {
            foreach (var s in subscriptions) {
                // The first subscription that matches handle, id and address gets the message. A
                // message with no match is dropped without a log entry.
                if (s.Handle == handle && s.VID == vid && s.Address.Equals(addr)) {
                    s._incoming(mid, data);
                    break;
                }
            }
        }

        private void tick(int dt)
        {
            // A zero-length tick is ignored, so subscriptions see only ticks where time has
            // passed.
            if (dt == 0)
                return;
            foreach (var s in subscriptions) s.tick(dt);
        }

        public iLogNode Logger { get; }
    }

}
