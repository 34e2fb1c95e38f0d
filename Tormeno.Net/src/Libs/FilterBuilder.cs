/*
 * Builds a tree of filters by keeping a stack of open groups with the root at the bottom: addItem
 * adds to the innermost group, addGroup adds a group and makes it innermost, and closeGroup
 * returns to its parent. Setting Root, which the first addGroup at depth 0 also does, clears that
 * group and restarts the stack from it.
 */
using System;
using System.Collections.Generic;

namespace Tormeno.Net.Libs {
	public class FilterBuilder<T> {
		private iFilter<T> item;
		private iGroupFilter<T> root;
		private List<iGroupFilter<T>> levels;

		public FilterBuilder(iGroupFilter<T> start_point = null) {
			levels = new List<iGroupFilter<T>>();
			item = null;
			Root = start_point;
		}

		public iGroupFilter<T> Root { get { return root; }
			set {
				root = value;
				reset();
			}
		}
		public iFilter<T> CurrentItem { get { return item; } }
		public iGroupFilter<T> CurrentGroup { get { return levels[levels.Count - 1]; } }
		public int Depth { get { return levels.Count; } }

		public void reset() {

			levels.Clear();
			item = null;
			if (Root != null) {
				root.clear();
				levels.Add(Root);
			}
		}

		public FilterBuilder<T> addItem(iFilter<T> o) {
			if (Depth < 1) throw new Exception("Добавьте группу сначала");
			CurrentGroup.add(o);
			item = o;
			return this;
		}

		public FilterBuilder<T> addGroup(iGroupFilter<T> o) {
			item = o;
			if (Depth == 0)
				Root = o;
			else {
				CurrentGroup.add(o);
				levels.Add(o);
			}
			return this;
		}

		public FilterBuilder<T> closeGroup() {
			// Depth 1 is the root, which is never closed.
			if (Depth <= 1) throw new Exception("Нарушен баланс addGroup/closeGroup");
			levels.RemoveAt(levels.Count - 1);
			item = CurrentGroup;
			return this;
		}
	}
}
