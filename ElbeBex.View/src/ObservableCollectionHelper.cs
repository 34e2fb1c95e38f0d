/*
 * Runs onAdd for every item in a collection now and for each item added later, and onRemove for
 * each item removed, until the token is cancelled.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using Caliburn.Micro;

namespace ElbeBex.View
{
    public static class ObservableCollectionHelper
    {
        public static void SubscribeCollectionChange<T>(this IObservableCollection<T> src, Action<T> onAdd, Action<T> onRemove, System.Threading.CancellationToken cancel)
        {
            // Only Add actions pass the filter; each item in NewItems goes to onAdd separately, so
            // a batch add produces one call per item.
            Observable.FromEventPattern<System.Collections.Specialized.NotifyCollectionChangedEventHandler, System.Collections.Specialized.NotifyCollectionChangedEventArgs>(h => src.CollectionChanged += h, h => src.CollectionChanged -= h)
                      .Where(a => a.EventArgs.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
                      .SelectMany(a => a.EventArgs.NewItems.Cast<T>())
                      .Subscribe(onAdd, cancel);
            // A separate subscription handles Remove; Replace, Move and Reset actions reach
            // neither callback.
            Observable.FromEventPattern<System.Collections.Specialized.NotifyCollectionChangedEventHandler, System.Collections.Specialized.NotifyCollectionChangedEventArgs>(h => src.CollectionChanged += h, h => src.CollectionChanged -= h)
                      .Where(a => a.EventArgs.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
                      .SelectMany(a => a.EventArgs.OldItems.Cast<T>())
                      .Subscribe(onRemove, cancel);
            // Existing items are replayed only after both subscriptions exist, so onAdd sees the
            // current contents as well as later additions.
            foreach (var item in src)
            {
                onAdd(item);
            }
        }
    }
}
