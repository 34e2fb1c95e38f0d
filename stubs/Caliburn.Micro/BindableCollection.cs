// Stand-in for Caliburn.Micro 3 (core): BindableCollection, an ObservableCollection whose changes are made on the UI thread.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Caliburn.Micro
{
    public class BindableCollection<T> : ObservableCollection<T>, IObservableCollection<T>
    {
        public BindableCollection()
        {
            IsNotifying = true;
        }

        public BindableCollection(IEnumerable<T> collection) : base(collection)
        {
            IsNotifying = true;
        }

        public bool IsNotifying { get; set; }

        public void NotifyOfPropertyChange(string propertyName)
        {
            if (IsNotifying)
                Execute.OnUIThread(() => OnPropertyChanged(new PropertyChangedEventArgs(propertyName)));
        }

        public void Refresh()
        {
            Execute.OnUIThread(() =>
            {
                OnPropertyChanged(new PropertyChangedEventArgs("Count"));
                OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            });
        }

        protected override void InsertItem(int index, T item) => Execute.OnUIThread(() => base.InsertItem(index, item));

        protected override void SetItem(int index, T item) => Execute.OnUIThread(() => base.SetItem(index, item));

        protected override void RemoveItem(int index) => Execute.OnUIThread(() => base.RemoveItem(index));

        protected override void MoveItem(int oldIndex, int newIndex) => Execute.OnUIThread(() => base.MoveItem(oldIndex, newIndex));

        protected override void ClearItems() => Execute.OnUIThread(() => base.ClearItems());

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (IsNotifying)
                base.OnCollectionChanged(e);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (IsNotifying)
                base.OnPropertyChanged(e);
        }

        /// <summary>Adds the items with one Reset notification.</summary>
        public virtual void AddRange(IEnumerable<T> items)
        {
            Execute.OnUIThread(() =>
            {
                var previous = IsNotifying;
                IsNotifying = false;
                var index = Count;
                foreach (var item in items)
                    base.InsertItem(index++, item);
                IsNotifying = previous;
                Refresh();
            });
        }

        /// <summary>Removes the items with one Reset notification.</summary>
        public virtual void RemoveRange(IEnumerable<T> items)
        {
            Execute.OnUIThread(() =>
            {
                var previous = IsNotifying;
                IsNotifying = false;
                foreach (var item in new List<T>(items))
                {
                    var index = IndexOf(item);
                    if (index >= 0)
                        base.RemoveItem(index);
                }
                IsNotifying = previous;
                Refresh();
            });
        }
    }
}
