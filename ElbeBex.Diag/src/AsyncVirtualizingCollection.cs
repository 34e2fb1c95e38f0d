using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using Caliburn.Micro;
using CommonKit.DataVirtualization;

namespace ElbeBex.Diag
{
    /// <summary>
    /// A virtualizing list that raises collection and property change events, so WPF views and
    /// bindings follow it. Adds, count loads and page loads all run on the UI thread.
    /// </summary>
    public class AsyncVirtualizingCollection<T> : VirtualizingCollection<T>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        public AsyncVirtualizingCollection(IItemsProvider<T> itemsProvider, 
            int pageSize, int pageTimeout): base(itemsProvider, pageSize, pageTimeout)
        {
        }

        #region Constructors

        public AsyncVirtualizingCollection(IItemsProvider<T> itemsProvider, int pageSize) : 
            base(itemsProvider, pageSize)
        {
        }

        public AsyncVirtualizingCollection(IItemsProvider<T> itemsProvider) : base(itemsProvider)
        {
        }
        #endregion

        #region INotifyCollectionChanged Members

        /// <summary>
        /// Event that is fired when the collection is changed - implements
        /// INotifyCollectionChanged interface
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        ///     Called when [collection changed].
        /// </summary>
        /// <param name="e">The e.</param>
        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            CollectionChanged?.Invoke(this, e);
        }

        /// <summary>
        ///     Fires the collection reset.
        /// </summary>
        protected void FireCollectionReset()
        {
            // Reset tells listeners to re-read the whole list.
            var e = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);

            OnCollectionChanged(e);
        }

        /// <summary>
        ///     Fires the collection add.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="index">The index.</param>
        protected void FireCollectionAdd(T item, int index)
        {
            // The index is the position the new item took. Add passes the count taken before
            // insertion.
            var e = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index);

            OnCollectionChanged(e);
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

        #region PropertyChanged

        /// <summary>
        /// Event fired when a Property changes - implements the INotifyPropertyChanged
        /// interface
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        ///     Called when [property changed].
        /// </summary>
        /// <param name="e">The e.</param>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        /// <summary>
        ///     Fires the property changed.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        private void FirePropertyChanged(string propertyName)
        {
            var e = new PropertyChangedEventArgs(propertyName);

            OnPropertyChanged(e);
        }

        #endregion

        #region IsLoading

        private bool _isLoading;

        /// <summary>
        /// Property to indicate to UI whether this collection is loading data
        /// </summary>
        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                if (!Equals(value, _isLoading)) _isLoading = value;

                FirePropertyChanged("IsLoading");
            }
        }

        #endregion

        #region IList<T> Members

        /// <summary>
        ///     Adds the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public override void Add(T item)
        {
            // The insert and its event run together on the UI thread, so collection views never
            // see a count that disagrees with the event.
            Execute.OnUIThread(() =>
            {
                // Reading Count before inserting gives the new item's position. With 3 items, the
                // new one gets index 3.
                var index = Count;
                base.Add(item);
                FireCollectionAdd(item, index);
            });
        }

        /// <summary>
        ///     Clears the collection and tells the views to re-read it, on the UI thread as Add does.
        /// </summary>
        public override void Clear()
        {
            Execute.OnUIThread(() =>
            {
                base.Clear();
                FireCollectionReset();
            });
        }

        #endregion

        #region Abstract Methods

        /// <summary>
        /// Loads the count of the collection on the UI thread and sets the Count property
        /// </summary>
        protected override void LoadCount()
        {
            // FetchCount runs inside the UI callback, so the dispatcher waits until it returns.
            Execute.OnUIThread(() =>
            {
                Count = 0;
                IsLoading = true;
                Count = FetchCount();
                IsLoading = false;
            });
        }

        /// <summary>
        /// Load the requested page on the UI thread. Retrive the page details and 
        /// call PopulatePage with the index and data.
        /// </summary>
        /// <param name="index">Index of the page.</param>
        protected override void LoadPage(int index)
        {
            // Fetching and populating the page run on the UI thread, and IsLoading is true for
            // that whole span.
            Execute.OnUIThread(() =>
            {
                IsLoading = true;
                var items = FetchPage(index);
                PopulatePage(index, items);
                IsLoading = false;
            });
        }
        #endregion
    }
}
