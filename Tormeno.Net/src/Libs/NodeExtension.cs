/*
 * Helpers for iNode trees: sibling and parent navigation, child counting, appending, recursive
 * removal, a depth-first walk, and enumeration of a node together with its following siblings.
 */
using System.Collections;
using System.Collections.Generic;

namespace Tormeno.Net.Libs {
	public static class NodeExtension {
		class Enumerator<T> : IEnumerator<iNode<T>> {
			private iNode<T> start;

			public Enumerator(iNode<T> first) { start = first; }

			object IEnumerator.Current { get { return Current; } }
			public iNode<T> Current { get; private set; }

			public bool MoveNext() {
				if (Current == null)
					Current = start;
				else
					Current = Current.Next;
				return Current != null;
			}

			public void Reset() { Current = null; }

			public void Dispose() {
				start = null;
				Current = null;
			}
		}

		class Enumerable<T> : IEnumerable<iNode<T>> {
			private readonly iNode<T> node;
			
			public Enumerable(iNode<T> node) { this.node = node; }

			public IEnumerator<iNode<T>> GetEnumerator() { return new Enumerator<T>(node); }

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
		}


		public static int childCount<T>(this iNode<T> self) {
			int count = 0;
			for (iNode<T> it = self.Child; it!= null; it = it.Next) {
				count++;
				if (it.Next == null) break;
			}
			return count;
		}

		public static iNode<T> last<T>(this iNode<T> self) {
			for (; self!=null; self = self.Next)
				if (self.Next == null)
					return self;
			return null;
		}

		public static iNode<T> first<T>(this iNode<T> self) {
			for (; self!=null; self = self.Prev)
				if (self.Prev == null)
					return self;
			return null;
		}

		public static iNode<T> top<T>(this iNode<T> self) {
			for (; self!=null; self = self.Parent)
				if (self.Parent == null)
					return self;
			return null;
		}

		/// <summary>
		/// With no children the list goes through add; otherwise insertAfter splices it after the
		/// last child. The given list is returned either way.
		/// </summary>
		public static iNode<T> addLast<T>(this iNode<T> self, iNode<T> list) {
			if (self.Child == null)
				self.add(list);
			else
				self.Child.last().insertAfter(list);
			return list;
		}

		/// <summary>
		/// Post-order: each child's destroy detaches it, which moves Parent.Child to the next
		/// sibling, so the loop ends when no children are left. The collector gets the children's
		/// values before the parent's, and a root with two leaf children returns 3.
		/// </summary>
		public static int destroy<T>(this iNode<T> self, System.Action<T> collector = null) {
			int count = 1; // Это мы
			while (self.Child != null) {
				count += self.Child.destroy<T>(collector);
			}
				
			if (collector != null) collector(self.Value);
			self.dettach();

			return count;
		}

		/// <summary>
		/// Visits self and its following siblings in pre-order. A false from item ends only the
		/// remaining siblings at that level, and outer levels go on. If open returns false, that
		/// node's child list is skipped, yet close is still called for any node that has children.
		/// </summary>
		public static void walk<T>(this iNode<T> self, System.Func<iNode<T>, bool> item, System.Func<iNode<T>, bool> open = null, System.Action<iNode<T>> close = null) {
			for (iNode<T> it=self; it!=null; it=it.Next) {
				if (!item(it)) return;
				if (it.Child != null) {
					if (open != null) {
						if (open(it))
							it.Child.walk(item, open, close);
					} else
						it.Child.walk(item, null, close);
					if (close != null) close(it);
				}
			}
		}

		public static IEnumerable<iNode<T>> enumerate<T>(this iNode<T> self) {
			return new Enumerable<T>(self);
		}
	}
}
