/*
 * Returns DateTime.Now, but reuses the previous value while Environment.TickCount has not changed,
 * so calls within one tick get an identical time.
 */
using System;

namespace Tormeno.Net.Libs {
	public class Clock {
		private static int lastTicks        = -1;
		private static DateTime lastDateTime = DateTime.MinValue;

		public static DateTime now { get {
			int ticks = Environment.TickCount;
			if (ticks == lastTicks)
				return lastDateTime;
			DateTime t = DateTime.Now;
			lastTicks = ticks;
			lastDateTime = t;
			return t;
		}}
		public static long Ticks {
			get { return now.Ticks; }
		}
	}
}
