/*
 * A countdown driven by tick calls: charge loads a delay, and tick subtracts the elapsed time and
 * fires Callback once when the count reaches zero or below. After firing, the timer stays Complete
 * until it is charged again.
 */
using System;

namespace TELSAVEL.Net.Services.Probe.Lib
{
    /// <summary>
    /// Не точный таймер - используется сразу для нескольких объектов
    /// </summary>
    internal class DelayTimer
    {
        public DelayTimer() { }

        public DelayTimer(int delay_time, Action<DelayTimer> callback = null)
        {
            timer = 0;
            Callback = callback;
        }

        public Action<DelayTimer> Callback  { get; set; }
        public bool Complete                { get { return (timer <= 0); } }
        public bool Running                 { get { return (timer > 0); } }

        public void charge(int delay)
        {
            // A zero or negative delay becomes 1, so the timer still runs and fires on the next
            // tick.
            if (delay <= 0)
                delay = 1;
            timer = delay;
        }

        public void charge(int min_delay, int max_delay)
        {
            // Random.Next excludes the upper bound, so charge(100, 200) picks a delay from 100 to
            // 199.
            charge(rnd.Next(min_delay, max_delay));
        }

        public void reset()
        {
            timer = 0;
        }

        public void tick(int dt)
        {
            if (timer <= 0)
                return;

            timer -= dt;

            if (timer > 0)
                return;

            if (Callback != null)
                Callback.Invoke(this);
        }

        private int timer;
        private static Random rnd = new Random();
    }
}
