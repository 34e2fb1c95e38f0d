/*
 * Converts between DateTime and two uint encodings: a count of whole seconds since Origin, and a
 * packed date whose fields sit in fixed bit ranges.
 */
using System;

namespace Tormeno.Net.Gears {
	public static class UrbClock	{
		public static readonly DateTime Origin;
		static UrbClock() {
			Origin = new DateTime(2000, 1, 1, 0, 0, 0);
		}

		public static DateTime urbTime2Native(uint time) {
			return Origin.AddSeconds(time);
		}

		public static DateTime urbDate2Native(uint date) {
			return new DateTime((int)(2000 + urbDateYear(date)), (int)(urbDateMonths(date)), (int)(urbDateDay(date)), (int)(urbDateHour(date)), (int)(urbDateMin(date)), (int)(urbDateSec(date)));
		}

		public static uint native2urbTime(DateTime t) {
			return (uint)(t.Subtract(Origin).TotalSeconds);
		}

		public static uint native2urbDate(DateTime t) {
			// Month and day are stored zero-based, and the getters add 1 back.
			return urbDate((uint)(t.Year - 2000), (uint)(t.Month - 1), (uint)(t.Day - 1), (uint)(t.Hour), (uint)(t.Minute), (uint)(t.Second));
		}

		public static uint urbDateYear(uint date) { return (date >> 26) & 63; }
		public static uint urbDateMonths(uint date) { return ((date >> 22) & 15) + 1; }
		public static uint urbDateDay(uint date) { return ((date >> 17) & 31) + 1; }
		public static uint urbDateHour(uint date) { return (date >> 12) & 31; }
		public static uint urbDateMin(uint date) { return (date >> 6) & 63; }
		public static uint urbDateSec(uint date) { return (date >> 0) & 63; }

		public static uint urbDate(uint y, uint n, uint d, uint h, uint m, uint s) {
			// Each field is masked, then shifted: year into bits 26-31 (years 2000 to 2063), month
			// into 22-25, day into 17-21, hour into 12-16, minute into 6-11 and second into 0-5.
			// For example, y=1, n=2, d=4, h=12, m=34, s=56 packs to 76073144, and urbDateMonths
			// then returns 2+1=3.
			return ((y & 63) << 26) | ((n & 15) << 22) | ((d & 31) << 17) | ((h & 31) << 12) | ((m & 63) << 6) | ((s & 63) << 0);
		}
	}
}
