/*
 * A queue capped at a fixed size: each Enqueue adds the item under a lock and, once the count
 * exceeds the cap, drops the oldest item.
 */
using System.Collections.Generic;

namespace ElbeBex.Core.Common
{
    public class FixedSizedQueue<T> : Queue<T>
    {
        private readonly object _syncRoot = new object();

        private readonly int _maxQueueSize;
        public FixedSizedQueue(int maxQueueSize)
        {
            _maxQueueSize = maxQueueSize;
        }
        public new void Enqueue(T item)
        {
            lock (_syncRoot)
            {
                base.Enqueue(item);
                if (Count > _maxQueueSize)
                {
                    Dequeue();
                }
            }
        }
    }
}
