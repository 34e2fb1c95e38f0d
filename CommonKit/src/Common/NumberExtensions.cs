using System;
using System.Globalization;

namespace CommonKit
{
    public static class NumberExtensions
    {
        private static readonly string[] SizeSuffixes = { "B", "KB", "MB", "GB", "TB", "PB", "EB" };

        /// <summary>
        /// A byte count in the largest unit that keeps it at 1 or more: 1536 gives "1.5 KB".
        /// </summary>
        public static string BytesToString(this long byteCount)
        {
            if (byteCount == 0) return "0 " + SizeSuffixes[0];
            var bytes = Math.Abs(byteCount);
            var place = Math.Min((int)Math.Floor(Math.Log(bytes, 1024)), SizeSuffixes.Length - 1);
            var num = Math.Round(bytes / Math.Pow(1024, place), 1);
            return (Math.Sign(byteCount) * num).ToString(CultureInfo.CurrentCulture) + " " + SizeSuffixes[place];
        }

        public static TimeSpan Seconds(this int seconds) => TimeSpan.FromSeconds(seconds);
    }
}
