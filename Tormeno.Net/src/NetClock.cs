/*
 * Keeps this node's copy of network time and decides which neighbour's time to accept. update
 * takes a report only when it is fresher (smaller update timeout) or comes from closer to the time
 * source (smaller distance), and stores both plus one. tick advances the time and ages the
 * timeout; on the tick after an accepted update or a seed, and every AutoUpdateTimeout ms, it asks
 * the node server to spread the time.
 */
using Tormeno.Net.Driver.URB;
using Tormeno.Net.Desc;

namespace Tormeno.Net
{
    public class NetClock
    {
        public iVirtualDevice Host { get; private set; }

        public uint Ticks { get { return time.tick; } }
        public uint UpdateTimeout { get { return time.update_timeout; } }
        public byte Distance { get { return time.distance; } }
        public NetTime NetTime { get { return time; } }

        public int LastUpdatedDirection { get; private set; }
        
        public int AutoUpdateTimeout { get; set; }

        private NetTime time;
        private bool updated;
        private int timer;

        public NetClock(iVirtualDevice host)
        {
            Host = host;

            this.time = new NetTime();
            this.LastUpdatedDirection = 0;
            this.updated = false;

            AutoUpdateTimeout = 1800 * 1000; //30 min
        }

        /// <summary>
        /// Example: with stored timeout 100 and distance 3, a report of 50 and 1 is accepted and
        /// stored as 51 and 2, while a report of 200 and 4 is rejected.
        /// </summary>
        public bool update(int directionID, uint ticks, uint timeout, byte dist)
        {
            
            if (timeout < time.update_timeout || dist < time.distance)
            {
                updated = true;
                LastUpdatedDirection = directionID;

                time.tick = ticks;
                time.update_timeout = timeout + 1;
                time.distance = (byte)(dist == 255 ? dist : dist + 1);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Timeout and distance 0 make this node the source: no report can be smaller, so update
        /// rejects every later report.
        /// </summary>
        public void seedTime()
        {
            updated = true;
            LastUpdatedDirection = 0;
            time.update_timeout = 0;
            time.distance = 0;
        }

        public void tick(int dt/* ms */)
        {
            if(dt == 0)
            {
                return;
            }

            time.tick += (uint)dt;
            // 3600*24*7*7*1000 ms is seven weeks, 4,233,600,000, which still fits a uint.
            if(time.tick >= 3600u * 24 * 7 * 7 * 1000)
            {
                time.tick -= 3600u * 24 * 7 * 7 * 1000;
            }

            // Adds dt only when the sum does not wrap, so the timeout saturates instead of
            // dropping to a small, fresh-looking value.
            if ((uint)(time.update_timeout + dt) > time.update_timeout)
            {
                time.update_timeout += (uint)dt;
            }

            if (updated)
            {
                updated = false;

                // Resetting timer postpones the next automatic push by a full AutoUpdateTimeout
                // after an accepted update.
                timer = 0;
                Host.NodeServer.updateNetTime(LastUpdatedDirection);
            }

            if (AutoUpdateTimeout > 0)
            {
                timer += dt;

                if (timer >= AutoUpdateTimeout)
                {
                    timer -= AutoUpdateTimeout;
                    
                    updated = false;
                    LastUpdatedDirection = 0;
                    
                    Host.NodeServer.updateNetTime(LastUpdatedDirection);
                }
            }
        }
    }
}
