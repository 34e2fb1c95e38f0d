/*
 * General extension helpers: attribute lookup, list access, range checks and clamping, tolerance
 * comparisons, element access on array segments, bit reads from byte segments, a task state test,
 * and duplicate detection in arrays.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Tormeno.Net.Libs
{
    public static class Extension
    {
        public const double cDoubleEpsilon = 1e-9;
        public const float cFloatEpsilon = 0.0001f;

        /// <summary>
        /// Returns the first matching attribute, or null when there is none.
        /// </summary>
        public static T getAttribute<T>(this Type self, bool inherit) where T : class
        {
            var list = self.GetCustomAttributes(typeof(T), inherit);
            if (list.Length == 0) return null;
            return list[0] as T;
        }

        public static bool isEmpty<T>(this IList<T> list) { return list.Count == 0; }
        /// <summary>
        /// first and last throw on an empty list, as the list indexer does.
        /// </summary>
        public static T first<T>(this IList<T> list) { return list[0]; }
        public static T last<T>(this IList<T> list) { return list[list.Count - 1]; }

        /// <summary>
        /// Both bounds are inclusive.
        /// </summary>
        public static bool inRange(this int v, int min, int max) { return v >= min && v <= max; }

        public static double clamp(this double v, double min, double max)
        {
            if (v < min) return min;
            if (v > max) return max;
            return v;
        }

        public static float clamp(this float v, float min, float max)
        {
            if (v < min) return min;
            if (v > max) return max;
            return v;
        }

        public static int clamp(this int v, int min, int max)
        {
            if (v < min) return min;
            if (v > max) return max;
            return v;
        }

        /// <summary>
        /// The comparison is strict: a difference equal to the tolerance counts as not equal.
        /// </summary>
        public static bool EqualsWithTolerance(this int a, int b, int tolerance) { return Math.Abs(a - b) < tolerance; }
        public static bool EqualsWithTolerance(this long a, long b, long tolerance) { return Math.Abs(a - b) < tolerance; }
        public static bool EqualsWithTolerance(this double a, double b, double tolerance = cDoubleEpsilon) { return Math.Abs(a - b) < tolerance; }
        public static bool EqualsWithTolerance(this float a, float b, float tolerance = cFloatEpsilon) { return Math.Abs(a - b) < tolerance; }
        public static bool isZero(this float a, float tolerance = cFloatEpsilon) { return Math.Abs(a) < tolerance; }
        /// <summary>
        /// The double overload defaults to the float epsilon, not cDoubleEpsilon.
        /// </summary>
        public static bool isZero(this double a, double tolerance = cFloatEpsilon) { return Math.Abs(a) < tolerance; }

        /// <summary>
        /// The index is relative to the segment's Offset; no check is made against the segment's
        /// Count.
        /// </summary>
        public static T get<T>(this ArraySegment<T> self, int inx) { return self.Array[self.Offset + inx]; }
        public static void set<T>(this ArraySegment<T> self, int inx, T v) { self.Array[self.Offset + inx] = v; }

        /// <summary>
        /// Reads bitLength bits starting at bitOffset. Within a byte, bits are counted from the
        /// least significant end, and each later chunk is placed below the earlier ones in the
        /// result. For example, the byte 180 read at offset 2 for 3 bits: 180 &gt;&gt; 2 = 45, and
        /// 45 &amp; 7 = 5.
        /// </summary>
        public static long getBits(this ArraySegment<byte> self, int bitOffset, int bitLength)
        {
            var result = (long)(0);

            while (bitLength > 0)
            {
                var index = bitOffset >> 3;
                var offset = bitOffset & 7;

                var value = self.get(index);
                value >>= offset;

                var bitsToRead = 8 - offset;
                // The last chunk is masked so that only the requested bits remain.
                if (bitsToRead > bitLength)
                {
                    bitsToRead = bitLength;
                    value &= (byte)((1 << (bitLength)) - 1);
                }
                // The result is shifted first so that the new chunk fills its lowest bits.
                result <<= bitsToRead;
                result |= value;
                bitOffset += bitsToRead;
                bitLength -= bitsToRead;
            }

            return result;
        }

        public static bool isRunning(this Task task)
        {
            // True only while the task has not completed, been canceled or faulted.
            return !task.IsCompleted && !task.IsCanceled && !task.IsFaulted;
        }

        // return index of first of two equal sequent items
        public static int findNotUniqueItem<T>(this T[] array, IComparer<T> comparer)
        {
            // The caller's array is sorted in place, and the returned index refers to the sorted
            // order: for [3, 1, 3] the array becomes [1, 3, 3] and the method returns 1. An array
            // with fewer than 2 items gives −1.
            Array.Sort(array, comparer);

            for (int i = 0; i < array.Length - 1; i++)
            {
                if (comparer.Compare(array[i], array[i + 1]) == 0)
                    return i;
            }

            return -1;
        }

        // return index of first of two equal sequent items
        public static int findNotUniqueItem<T>(this T[] array) where T : System.IComparable<T>
        {
            Array.Sort(array);

            for (int i = 0; i < array.Length - 1; i++)
            {
                if (array[i].CompareTo(array[i + 1]) == 0)
                    return i;
            }

            return -1;
        }
    }
}
