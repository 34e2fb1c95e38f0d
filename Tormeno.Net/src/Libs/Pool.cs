/*
 * Reuses freed objects before the factory creates new ones. Count is the number of objects ever
 * created, and free never lowers it, so once Count reaches Capacity alloc throws unless a freed
 * item is waiting. A max_count of zero or less means no limit.
 */
using System;
using System.Collections.Generic;

namespace Tormeno.Net.Libs {
	public class Pool<T> {
		private Stack<T> pool;
		private Func<T> factory;

		public Pool(int max_count, Func<T> item_factory) {
			Count = 0;
			Capacity = max_count > 0 ? max_count : int.MaxValue;
			factory = item_factory;
			pool = new Stack<T>();
		}

		public int FreeCount { get { return pool.Count; } }
		public int Count { get; private set; }
		public int Capacity { get; private set; }

		public T alloc() {
			if (pool.Count > 0)
				return pool.Pop();
			if (Count >= Capacity)
				throw new OverflowException();
			Count++;
			return factory();
		}

		public void free(T item) {
			pool.Push(item);
		}
	}
}
