/*
 * Queue that drops its oldest item once full, so it keeps only the latest Limit entries.
 */
using System.Collections.Generic;

namespace ElbeBex.Rdf
{
    public class LimitedQueue<T>: Queue<T>
    {
        private int _limit = -1;

        public int Limit
        {
            get { return _limit;}
            set { _limit = value; }
        }

        public LimitedQueue(int limit)
            : base(limit)
        {
            Limit = limit;
        }

        /// <summary>
        /// Hides rather than overrides Queue.Enqueue, so the limit holds only when the call goes
        /// through a LimitedQueue reference.
        /// </summary>
        public new void Enqueue(T item)
        {
            if (Count >= Limit)
            {
                Dequeue();
            }
            base.Enqueue(item);
        }


    }
}
