/*
 * LINQ-style helpers: an eager ForEach, lazy filters for nulls and for a target type, and searches
 * that return the item with the largest or smallest selected value.
 */
namespace ElbeBex.Core.Extentions
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> values, Action<T> action)
        {
            // Runs immediately, unlike the lazy helpers below; a null source throws.
            foreach (var val in values)
            {
                action(val);
            }
        }

        public static IEnumerable<T> IgnoreNulls<T>(this IEnumerable<T> target)
        {
            if (target == null)
            {
                // A null source yields an empty sequence instead of throwing; because of yield the
                // check runs only when enumeration starts.
                yield break;
            }

            foreach (var val in target)
            {
                if (val != null)
                {
                    yield return val;
                }
            }
        }

        public static TItem MaxItem<TItem, TValue>(this IEnumerable<TItem> items, Func<TItem, TValue> selector, out TValue maxValue) where TItem : class where TValue : IComparable
        {
            // Null items are skipped and the first non-null item always becomes the initial max,
            // so the default maxValue is never compared; empty or all-null input returns null with
            // maxValue at its default.
            TItem maxItem = null;
            maxValue = default(TValue);
            foreach (var item in items)
            {
                if (item == null)
                {
                    continue;
                }

                var value = selector(item);
                // Strict greater-than keeps the first of equal maxima; values 3, 7, 7 return the
                // item of the first 7.
                if ((maxItem == null) || (value.CompareTo(maxValue) > 0))
                {
                    maxValue = value;
                    maxItem = item;
                }
            }

            return maxItem;
        }

        public static TItem MaxItem<TItem, TValue>(this IEnumerable<TItem> items, Func<TItem, TValue> selector) where TItem : class where TValue : IComparable
        {
            TValue maxValue;
            return items.MaxItem(selector, out maxValue);
        }

        public static TItem MinItem<TItem, TValue>(this IEnumerable<TItem> items, Func<TItem, TValue> selector, out TValue minValue) where TItem : class where TValue : IComparable
        {
            TItem minItem = null;
            minValue = default(TValue);
            foreach (var item in items)
            {
                if (item == null)
                {
                    continue;
                }

                var value = selector(item);
                // As in MaxItem, ties keep the earliest item and empty input returns null.
                if ((minItem == null) || (value.CompareTo(minValue) < 0))
                {
                    minValue = value;
                    minItem = item;
                }
            }

            return minItem;
        }
        
        public static TItem MinItem<TItem, TValue>(this IEnumerable<TItem> items, Func<TItem, TValue> selector) where TItem : class where TValue : IComparable
        {
            TValue minValue;
            return items.MinItem(selector, out minValue);
        }

        public static IEnumerable<T> TryCast<T>(this IEnumerable src)
        {
            foreach (var item in src)
            {
                // Null items and items of other types are dropped, since is is false for null.
                if (item is T)
                {
                    yield return (T)item;
                }
            }
        }
    }
}
