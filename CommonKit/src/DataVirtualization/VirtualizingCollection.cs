/*
 * Presents a provider-backed list whose items are read in fixed-size pages only when an index is
 * read. The indexer finds the page for an index, asks RequestPage for it and for a neighbour,
 * drops stale pages through CleanUpPages, and then reads from the cached page. RequestPage puts a
 * null placeholder and a touch time into two dictionaries and calls LoadPage, which fetches a
 * range from the provider and hands it to PopulatePage. Count is fetched once and then kept
 * locally: Add and Clear update it without asking the provider again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace CommonKit.DataVirtualization
{
    /// <summary>
    /// A list that reads its items from an IItemsProvider page by page, on demand, and drops pages
    /// not touched for pageTimeout milliseconds. Count is read from the provider on first use.
    /// </summary>
    public class VirtualizingCollection<T> : IList<T>, IList
    {
        /// <summary>
        /// Page index to its items; a null value marks a page that has been requested but not yet
        /// populated.
        /// </summary>
        private readonly Dictionary<int, IList<T>> _pages = new Dictionary<int, IList<T>>();
        /// <summary>
        /// Last time each page was requested; CleanUpPages reads it, and it holds the same keys as
        /// _pages.
        /// </summary>
        private readonly Dictionary<int, DateTime> _pageTouchTimes = new Dictionary<int, DateTime>();
        /// <summary>
        /// -1 means the count has not been read yet; the Count getter replaces it on first use.
        /// </summary>
        private int _count = -1;

        public VirtualizingCollection(IItemsProvider<T> itemsProvider, int pageSize, int pageTimeout)
        {
            ItemsProvider = itemsProvider ?? throw new ArgumentNullException(nameof(itemsProvider));
            if (pageSize < 1) throw new ArgumentOutOfRangeException(nameof(pageSize));
            PageSize = pageSize;
            PageTimeout = pageTimeout;
        }

        public VirtualizingCollection(IItemsProvider<T> itemsProvider, int pageSize)
            : this(itemsProvider, pageSize, 10000)
        {
        }

        public VirtualizingCollection(IItemsProvider<T> itemsProvider)
            : this(itemsProvider, 100, 10000)
        {
        }

        public IItemsProvider<T> ItemsProvider { get; }

        public int PageSize { get; }

        /// <summary>
        /// Milliseconds after which an untouched page is dropped.
        /// </summary>
        public long PageTimeout { get; }

        public virtual int Count
        {
            get
            {
                // The count is set to 0 before LoadCount runs, so a read of Count during loading
                // returns 0 instead of starting the load again.
                if (_count == -1)
                {
                    _count = 0;
                    LoadCount();
                }
                return _count;
            }
            protected set { _count = value; }
        }

        public T this[int index]
        {
            get
            {
                if (index < 0 || index >= Count) throw new ArgumentOutOfRangeException(nameof(index));
                // With PageSize 100, index 175 gives page 1 at offset 75. Offset 75 is above 50,
                // so page 2 is also requested, provided 1 < Count / 100.
                var pageIndex = index / PageSize;
                var pageOffset = index % PageSize;

                RequestPage(pageIndex);
                // Near the end of a page the next one is loaded too, and near its start the
                // previous one, so scrolling does not stall on a page border.
                if (pageOffset > PageSize / 2 && pageIndex < Count / PageSize)
                    RequestPage(pageIndex + 1);
                if (pageOffset < PageSize / 2 && pageIndex > 0)
                    RequestPage(pageIndex - 1);

                // Cleanup runs on every read, so a page that has not been read for longer than
                // PageTimeout is dropped on the next access to any index.
                CleanUpPages();

                // The default value is returned while the page is still a null placeholder, or
                // when the provider returned fewer items than the offset needs.
                if (!_pages.TryGetValue(pageIndex, out var page) || page == null || pageOffset >= page.Count)
                    return default(T);
                return page[pageOffset];
            }
            set { throw new NotSupportedException(); }
        }

        object IList.this[int index]
        {
            get { return this[index]; }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Adds the item to the provider; the page it lands on is read again on next use.
        /// </summary>
        public virtual void Add(T item)
        {
            // The count is taken before the provider grows, so count / PageSize is the page the
            // new item lands on. With 250 items and PageSize 100, page 2 is dropped and Count
            // becomes 251.
            var count = Count;
            ItemsProvider.Add(item);
            var pageIndex = count / PageSize;
            _pages.Remove(pageIndex);
            _pageTouchTimes.Remove(pageIndex);
            Count = count + 1;
        }

        int IList.Add(object value)
        {
            Add((T)value);
            // The new item is last, so its index is the new Count minus one.
            return Count - 1;
        }

        public virtual void Clear()
        {
            ItemsProvider.Clear();
            _pages.Clear();
            _pageTouchTimes.Clear();
            Count = 0;
        }

        public bool Contains(T item) => IndexOf(item) >= 0;

        bool IList.Contains(object value) => value is T item && Contains(item);

        /// <summary>
        /// Looks only in the pages now loaded.
        /// </summary>
        public int IndexOf(T item)
        {
            // Only cached pages are searched, so an item on an unloaded page gives -1. A hit maps
            // back to its list index as page key × PageSize + offset.
            foreach (var page in _pages)
            {
                var i = page.Value.IndexOf(item);
                if (i >= 0) return page.Key * PageSize + i;
            }
            return -1;
        }

        int IList.IndexOf(object value) => value is T item ? IndexOf(item) : -1;

        public IEnumerator<T> GetEnumerator()
        {
            // Each step goes through the indexer, so enumerating the list loads pages and drops
            // stale ones just as reading each index would.
            for (var i = 0; i < Count; i++)
            {
                yield return this[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void CopyTo(T[] array, int arrayIndex)
        {
            for (var i = 0; i < Count; i++) array[arrayIndex + i] = this[i];
        }

        void ICollection.CopyTo(Array array, int index)
        {
            for (var i = 0; i < Count; i++) array.SetValue(this[i], index + i);
        }

        public void Insert(int index, T item) => throw new NotSupportedException();
        void IList.Insert(int index, object value) => throw new NotSupportedException();
        public bool Remove(T item) => throw new NotSupportedException();
        void IList.Remove(object value) => throw new NotSupportedException();
        public void RemoveAt(int index) => throw new NotSupportedException();
        void IList.RemoveAt(int index) => throw new NotSupportedException();

        public bool IsReadOnly => false;
        bool IList.IsFixedSize => false;
        public object SyncRoot => this;
        public bool IsSynchronized => false;

        #region Paging

        public void CleanUpPages()
        {
            var now = DateTime.Now;
            // The keys are copied first because entries are removed inside the loop.
            foreach (var key in _pageTouchTimes.Keys.ToList())
            {
                // Page 0 stays, so a list shown from the top never reloads.
                if (key != 0 && (now - _pageTouchTimes[key]).TotalMilliseconds > PageTimeout)
                {
                    _pages.Remove(key);
                    _pageTouchTimes.Remove(key);
                }
            }
        }

        protected virtual void PopulatePage(int pageIndex, IList<T> page)
        {
            // A page is stored only while its placeholder is still there, so a result that arrives
            // after CleanUpPages or Add has removed the key is thrown away.
            if (_pages.ContainsKey(pageIndex))
                _pages[pageIndex] = page;
        }

        protected virtual void RequestPage(int pageIndex)
        {
            if (!_pages.ContainsKey(pageIndex))
            {
                // The placeholder and touch time are added before loading, so a repeat request for
                // the same page during the load only updates its time.
                _pages.Add(pageIndex, null);
                _pageTouchTimes.Add(pageIndex, DateTime.Now);
                LoadPage(pageIndex);
            }
            else
            {
                _pageTouchTimes[pageIndex] = DateTime.Now;
            }
        }

        #endregion

        #region Load

        protected virtual void LoadCount()
        {
            Count = FetchCount();
        }

        protected virtual void LoadPage(int pageIndex)
        {
            PopulatePage(pageIndex, FetchPage(pageIndex));
        }

        protected IList<T> FetchPage(int pageIndex)
        {
            // Page n covers provider items from n × PageSize, up to PageSize of them.
            return ItemsProvider.FetchRange(pageIndex * PageSize, PageSize);
        }

        protected int FetchCount()
        {
            return ItemsProvider.FetchCount();
        }

        #endregion
    }
}
