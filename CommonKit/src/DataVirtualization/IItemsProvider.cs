/*
 * Defines the paging source for a virtualizing collection and an in-memory implementation in which
 * every member locks the same list, so counts, reads, adds and clears from different threads do
 * not interleave.
 */
using System.Collections.Generic;

namespace CommonKit.DataVirtualization
{
    /// <summary>
    /// Source of the items a VirtualizingCollection shows page by page.
    /// </summary>
    public interface IItemsProvider<T>
    {
        int FetchCount();

        IList<T> FetchRange(int startIndex, int count);

        void Add(T item);

        void Clear();
    }

    /// <summary>
    /// Items held in memory in a list.
    /// </summary>
    public class ListProvider<T> : IItemsProvider<T>
    {
        private readonly List<T> _items = new List<T>();

        public ListProvider()
        {
        }

        public int FetchCount()
        {
            lock (_items) return _items.Count;
        }

        public IList<T> FetchRange(int startIndex, int count)
        {
            lock (_items)
            {
                // A start index at or past the end gives an empty list, and count is clamped to
                // what remains. With 10 items, FetchRange(8, 5) returns items 8 and 9.
                if (startIndex >= _items.Count) return new List<T>();
                // GetRange returns a new list, so callers do not hold a live view of the items
                // under lock.
                return _items.GetRange(startIndex, System.Math.Min(count, _items.Count - startIndex));
            }
        }

        public void Add(T item)
        {
            lock (_items) _items.Add(item);
        }

        public void Clear()
        {
            lock (_items) _items.Clear();
        }
    }
}
