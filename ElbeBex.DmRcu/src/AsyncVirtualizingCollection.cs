/*
 * Extends the paged VirtualizingCollection so that bound views are told about changes: it raises
 * collection-changed events for adds and resets, and a property-changed event for IsLoading. Add,
 * LoadCount and LoadPage each hand their work to Caliburn.Micro's Execute.OnUIThread, so
 * base-class state and the events that follow are touched from the UI thread. Each load sets
 * IsLoading to true before the base class's FetchCount or FetchPage call and back to false after
 * it, so a view can show progress around the fetch.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using Caliburn.Micro;
using CommonKit.DataVirtualization;

namespace ElbeBex.DmRcu
{
    public  class AsyncVirtualizingCollection<T> : VirtualizingCollection<T>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        /// <summary>
        /// pageSize and pageTimeout go straight to the base class, which does the paging; this
        /// class only wraps its members with notifications and UI-thread dispatch.
        /// </summary>
        public AsyncVirtualizingCollection(IItemsProvider<T> itemsProvider, int pageSize, int pageTimeout) : base(itemsProvider, pageSize, pageTimeout)
        {
        }

        public AsyncVirtualizingCollection(IItemsProvider<T> itemsProvider, int pageSize) : base(itemsProvider, pageSize)
        {
        }

        public AsyncVirtualizingCollection(IItemsProvider<T> itemsProvider)
            : base(itemsProvider)
        {
        }
        #region INotifyCollectionChanged Related Code

        /// <summary>
        /// Occurs when the collection changes, either by adding or removing an item.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;


        /// <summary>
        /// Raises the <see cref="CollectionChanged"/> event.
        /// </summary>
        /// <param name="e">The <see cref="NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // The handler is copied to a local first, so a subscriber removed between the null
            // check and the call cannot turn the invocation into a null reference.
            var handler = this.CollectionChanged;
            if (handler != null)
                handler(this, e);
        }

        protected void FireCollectionReset()
        {
            // A Reset carries no items or index, so listeners must re-read the whole collection.
            var arg = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
            OnCollectionChanged(arg);
        }
        protected void FireCollectionAdd(T item, int index)
        {
            // The index is the slot the item occupies after the add; callers pass the count taken
            // before adding, for example 5 for the sixth item.
            var arg = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index);
            OnCollectionChanged(arg);
        }
        protected void FireCollectionMove(T item, int index)
        {
        }
        protected void FireCollectionRemove(T item, int index)
        {
        }
        protected void FireCollectionReplace(T item, int index)
        {
        }
        #endregion




        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            var ev = PropertyChanged;
            if (ev != null)
                ev(this, e);
        }


        private void FirePropertyChanged(string propertyName)
        {
            var arg = new PropertyChangedEventArgs(propertyName);
            OnPropertyChanged(arg);
        }
        #endregion



        #region IList Members
        private bool _isLoading;

        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                if (!Equals(value, _isLoading))
                {
                    _isLoading = value;
                }
                // PropertyChanged is raised on every set, even when the value is unchanged, so
                // both halves of each true/false pair in LoadCount and LoadPage reach listeners.
                FirePropertyChanged("IsLoading");
            }
        }

        public override void Add(T item)
        {
            Execute.OnUIThread(() =>
            {
                // Count is read before base.Add so that the reported index matches the new item's
                // slot: with 3 items, the new one is reported at index 3.
                var index = Count;
                base.Add(item);

                FireCollectionAdd(item, index);
            });
        }

        #endregion

        protected override void LoadCount()
        {
            Execute.OnUIThread(
                () =>
                    {
                        // Count is zeroed first so that listeners see an empty collection while
                        // FetchCount runs, and then the real count is stored.
                        Count = 0;
                        IsLoading = true;
                        Count = FetchCount();
                        IsLoading = false;
                    });
        }

        protected override void LoadPage(int index)
        {
            Execute.OnUIThread(
                () =>
                    {
                        IsLoading = true;
                        // Fetching and PopulatePage run in the same UI-thread callback, so
                        // IsLoading goes back to false only once the page is stored.
                        IList<T> page = FetchPage(index);
                        PopulatePage(index, page);
                        IsLoading = false;
                    });
        }
    }
}
