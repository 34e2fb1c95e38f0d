/*
 * Tracks whether a link is alive from elapsed time. The owner calls tick(dt) regularly and calls
 * incoming() whenever data arrives, which zeroes both timers. Online stays true while the time
 * since the last incoming() is below OfflineTimeout. While Active and PingTimeout is positive,
 * PingSender runs each time the ping timer passes its limit.
 */
using System;

namespace Tormeno.Net.Gears
{
    public class LinkKeeper
    {
        public LinkKeeper(int offline_timeout_ms, int ping_timeout_ms , Action<LinkKeeper> sender)
        {
            OfflineTimeout = offline_timeout_ms;
            PingTimeout    = ping_timeout_ms;
            // Pinging starts enabled only for a positive ping interval, and Online stays false
            // until the first tick.
            Active         = ping_timeout_ms > 0;
            PingSender     = sender;
            Online         = false;
        }

        public bool Active { get; set; }
        public int PingTimeout { get; set; } // ms
        public int OfflineTimeout { get; set; } // ms
        public Action<LinkKeeper> PingSender { get; set; }
        public bool Online { get; private set; }

        public void incoming()
        {
            offline_timer = 0;
            ping_timer = 0;
        }

        public void tick(int dt)
        {
            offline_timer += dt;
            Online = offline_timer < OfflineTimeout;
            if (Active && (PingTimeout > 0))
            {
                ping_timer += dt;
                // The test is strictly greater: with PingTimeout 1000 and ticks of 300, the fourth
                // tick (1200) fires, and the reset discards the 200 ms excess.
                if (ping_timer > PingTimeout)
                {
                    ping_timer = 0;
                    PingSender?.Invoke(this);
                }
            }
        }

        private int offline_timer;
        private int ping_timer;
    }

}
