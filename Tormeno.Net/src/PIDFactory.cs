/*
 * Issues nonzero 16-bit packet IDs from one static counter, seeded from the clock's tick count
 * unless a nonzero start is given.
 */
using System;

namespace Tormeno.Net
{
    public static class PIDFactory
    {
        static ushort pid_counter;

        static PIDFactory()
        {
            initPIDGenerator();
        }

        public static ushort generatePID()
        {
            pid_counter++;
            // Wrapping past 65535 gives 0, which is skipped, so the next ID after 65535 is 1.
            if (0==pid_counter) pid_counter++;
            return pid_counter;
        }

        static public void initPIDGenerator(ushort cnt = 0)
        {
            if (0 == cnt) cnt = (ushort)(DateTime.Now.Ticks);
            pid_counter = cnt;
        }
    }
}
