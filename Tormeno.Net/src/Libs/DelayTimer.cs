/*
 * Counts down a delay in caller-supplied ticks and fires a callback when it runs out. After
 * firing, it reloads Timeout, so a positive Timeout repeats and a Timeout of 0 stops after one
 * run. Nothing advances it except calls to tick.
 */
using System;

namespace Tormeno.Net.Libs
{
    public class DelayTimer
    {
        /// <summary>
        /// One shared generator seeded from the clock serves the randomized charge.
        /// </summary>
        static private readonly Random rnd = new Random(DateTime.Now.Ticks.GetHashCode());

        public DelayTimer() { }
        public DelayTimer(int timeout = 0, Action<DelayTimer> callback = null)
        {
            timer = timeout;
            Timeout = timeout;
            Callback = callback;
        }

        public DelayTimer(int timeout, int initial_time, Action<DelayTimer> callback = null)
        {
            timer = initial_time;
            Timeout = timeout;
            Callback = callback;
        }

        public Action<DelayTimer> Callback { get; set; }
        public int Timeout { get; set; }
        public bool Complete { get { return timer <= 0; } }
        public bool Running { get { return timer > 0; } }

        public void charge(int delay)
        {
            // A delay of 0 or less becomes 1, so a charged timer is always Running.
            if (delay <= 0)
                delay = 1;

            timer = delay;
        }
        public void charge(int min_delay, int max_delay)
        {
            // Random.Next excludes max_delay, so charge(10, 20) picks from 10 to 19.
            charge(rnd.Next(min_delay, max_delay));
        }
        public void charge()
        {
            timer = Timeout;
        }
        public void reset()
        {
            timer = 0;
        }
        /// <summary>
        /// With Timeout 100 and timer 100, four tick(30) calls give 70, 40, 10 and −20, then fire
        /// the callback and reload 100. A stopped timer ignores ticks.
        /// </summary>
        public void tick(int dt)
        {
            if (timer <= 0) return;

            timer -= dt;
            if (timer > 0)
                return;

            if (Callback != null)
                Callback(this);

            timer = Timeout;
        }

        private int timer = 0;
    }
}
