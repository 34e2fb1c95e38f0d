/*
 * Keeps items in first-in, first-out order and raises a collection-changed event for each add and
 * remove. This lets a bound view follow the queue as it changes. Once the count passes Limit, each
 * Enqueue first drops the oldest item.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace ElbeBex.Rdf
{
    public class LimitedObservableQueue<T> : INotifyCollectionChanged, IEnumerable<T>
    {
        private readonly Queue<T> _queue = new Queue<T>();


        public LimitedObservableQueue(int limit)
        {
            Limit = limit;
        }

        public int Limit { get; private set; }

        public int Count => _queue.Count;

        public T Peek()
        {
            return _queue.Peek();
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Trimming runs before the add, so listeners get the Remove event for the oldest item,
        /// then the Add event for the new one.
        /// </summary>
        public void Enqueue(T item)
        {
            if (_queue.Count > Limit)
            {
                Dequeue();
            }

            _queue.Enqueue(item);
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
        }

        public T Dequeue()
        {
            // On an empty queue, Queue<T>.Dequeue throws InvalidOperationException, so no event is
            // raised.
            var item = _queue.Dequeue();
            // Index 0 is reported because the item leaves the head of the queue, which is the
            // first position when the queue is enumerated.
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, 0));
            return item;
        }


        public IEnumerator<T> GetEnumerator()
        {
            return _queue.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
