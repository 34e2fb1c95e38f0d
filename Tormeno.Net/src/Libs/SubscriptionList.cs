/*
 * Holds subscribers in a doubly linked list behind a sentinel head. subscribe inserts at the
 * front, so enumeration runs newest first, and it returns the entry as an IDisposable whose
 * Dispose unlinks it and passes the value to its collector. unsubscribe, clear and disposing the
 * handle all remove entries through that same Dispose.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Tormeno.Net.Libs {
	public class SubscriptionList<T>:IEnumerable<T> {
		private class Item:IDisposable {

			public Item Next { get; set; }
			public Item Prev { get; set; }
			public T Value { get; set; }
			public Action<T> Collector { get; set; }
			
			/// <summary>
			/// A second Dispose finds no links and no collector, so it does nothing further.
			/// </summary>
			public void Dispose() {
				if (Next != null)
					Next.Prev = Prev;
				if (Prev != null)
					Prev.Next = Next;
				Next = null;
				Prev = null;
				if (Collector != null)
					Collector(Value);
				Value = default(T);
				Collector = null;
			}
		}

		private class Enumerator:IEnumerator<T> {
			private Item item;
			public Enumerator(Item it) {
				item = it;
			}

			public T Current { get { return item.Value; } }

			public void Dispose() {
				item = null;
			}

			public bool MoveNext() {
				// The enumerator starts on the sentinel, so the first MoveNext lands on the newest
				// subscriber.
				if (item.Next == null)
					return false;
				item = item.Next;
				return true;
			}

			public void Reset() {
				while (item.Prev != null)
					item = item.Prev;
			}

			object IEnumerator.Current { get { return Current; } }
		}

		private readonly Item list = new Item();

		public SubscriptionList(Action<T> collector = null) {
			Collector = collector;
		}

		public Action<T> Collector { get; set; }

		public bool Empty { get { return list.Next == null; } }

		public IDisposable subscribe (T v) {
			return subscribe(v, Collector);
		}

		public IDisposable subscribe(T v, Action<T> collector) {
			Item it = new Item {
				Value = v,
				Next = list.Next,
				Prev = list,
				Collector = collector
			};
			if (list.Next != null)
				list.Next.Prev = it;
			list.Next = it;
			return it;
		}

		public bool unsubscribe (T v) {
			for (Item item = list.Next; item != null; item = item.Next)
				if ((object)item.Value == (object)v) {
					item.Dispose();
					return true;
				}
			return false;
		}

		public void clear() {
			// Each Dispose unlinks the front entry, so the loop ends once the sentinel has no next
			// entry, and every entry's collector is called.
			while (list.Next != null)
				list.Next.Dispose();
		}

		public void map(Action<T>func) {
			for (Item item = list.Next; item != null; item = item.Next)
				func(item.Value);
		}

		public T findFirst(Func<T, bool> predicate) {
			for (Item item = list.Next; item != null; item = item.Next)
				if (predicate(item.Value))
					return item.Value;
			return default (T);
		}

		public IEnumerator<T> GetEnumerator() {
			return new Enumerator(list);
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}
}
