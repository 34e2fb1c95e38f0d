/*
 * Hands out integer IDs from 0 to capacity-1, with -1 meaning unassigned. register claims an ID
 * that an object already carries. assign gives an unassigned object the first free slot at or
 * after the cursor next. A map entry of -1 marks a free slot.
 */
using System;

namespace Tormeno.UDDB
{
    internal class ID_Assignator
    {
        private iAnalyzerCollector analyzer;
        private int[] map;
        private int next;
        private int capacity;

        public ID_Assignator(int capacity, iAnalyzerCollector an = null)
        {
            this.analyzer = an;
            this.capacity = capacity;
            this.map = new int[capacity];
            clear();
        }

        public void clear()
        {
            for (int i = 0; i < capacity; i++)
            {
                map[i] = -1;
            }
            next = 0;
        }

        /// <summary>
        /// Returns false for an ID that is already claimed; the increment turns -1 into 0, which
        /// marks the slot as taken.
        /// </summary>
        public bool register(Object obj)
        {
            if (obj.ID == -1)
                return true;

            if (map[obj.ID] != -1)
                return false;

            map[obj.ID] += 1;
            return true;
        }

        public bool assign(Object obj)
        {
            if (obj.ID != -1)
                return true;

            if (analyzer != null)
            {
                analyzer.autoAssignElementID(obj);
            }

            if (next == capacity)
                return false;

            obj.ID = getNext();

            return obj.ID != -1;
        }

        /// <summary>
        /// The cursor only moves forward, so a slot it has passed is not looked at again until
        /// clear.
        /// </summary>
        private int getNext()
        {
            while (next < capacity)
            {
                if (map[next] == -1)
                {
                    next += 1;
                    return next - 1;
                }
                next += 1;
            }
            return -1;
        }
    }
}
