/*
 * Tracks whether a link is alive from the time since the last incoming traffic, and calls
 * PingSender whenever the link stays quiet for longer than PingTimeout. The owner calls incoming
 * for each received message and calls tick with the elapsed milliseconds.
 */
using System;

namespace TELSAVEL.Net.Services.Probe.Lib
{
    public class LinkKeeper
    {
        public LinkKeeper(int offline_timeout_ms, int ping_timeout_ms, Action<LinkKeeper> sender)
        {
            OfflineTimeout = offline_timeout_ms;
            PingTimeout = ping_timeout_ms;
            // A ping timeout of zero or less leaves pinging off from the start.
            Active = ping_timeout_ms > 0;
            PingSender = sender;
            Online = false;
        }

        public bool Active { get; set; }

        public int PingTimeout { get; set; }

        public int OfflineTimeout { get; set; }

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
            // Online is recomputed only here, so it stays false until the first tick after
            // construction, even if incoming was already called.
            Online = offline_timer < OfflineTimeout;

            if (Active && PingTimeout > 0) {
                ping_timer += dt;
                if (ping_timer > PingTimeout) {
                    ping_timer = 0;
                    if (PingSender != null)
                        PingSender(this);
                }
            }
        }

        private int offline_timer;

        private int ping_timer;

        private int ping_timeout;
    }
}
