using System;
using System.Collections;
using System.Collections.Generic;

namespace CommonKit
{
    /// <summary>
    /// Double-ended queue of fixed capacity on a ring buffer. PushForce appends at the back and,
    /// when full, drops the oldest item at the front.
    /// </summary>
    public class Deque<T> : IEnumerable<T>
    {
        private readonly T[] _items;
        private int _head;
        private int _count;
        private readonly object _sync = new object();

        public Deque(int capacity)
        {
            if (capacity < 1) throw new ArgumentOutOfRangeException(nameof(capacity));
            _items = new T[capacity];
        }

        public int Capacity => _items.Length;

        public int Count
        {
            get { lock (_sync) return _count; }
        }

        public void PushForce(T item)
        {
            lock (_sync)
            {
                if (_count == _items.Length)
                {
                    _items[_head] = item;
                    _head = (_head + 1) % _items.Length;
                }
                else
                {
                    _items[(_head + _count) % _items.Length] = item;
                    _count++;
                }
            }
        }

        /// <summary>
        /// Items from the oldest to the newest.
        /// </summary>
        public T[] ToArray()
        {
            lock (_sync)
            {
                var result = new T[_count];
                for (var i = 0; i < _count; i++)
                    result[i] = _items[(_head + i) % _items.Length];
                return result;
            }
        }

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)ToArray()).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
