using System;
using System.Collections.Generic;

namespace CommonKit
{
    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> values, Action<T> action)
        {
            foreach (var val in values)
            {
                action(val);
            }
        }

        /// <summary>
        /// A null source gives an empty sequence; null items are dropped.
        /// </summary>
        public static IEnumerable<T> IgnoreNulls<T>(this IEnumerable<T> target)
        {
            if (target == null) yield break;
            foreach (var val in target)
            {
                if (val != null) yield return val;
            }
        }
    }
}
