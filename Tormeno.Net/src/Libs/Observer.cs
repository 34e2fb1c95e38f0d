/*
 * Tracks position during a tree traversal: item records the current value and asks Visitor whether
 * to continue, open pushes that value onto the path if Open allows it, and close pops it. Every
 * open must be paired with a close, and close throws when the path is empty.
 */
using System;
using System.Collections.Generic;

namespace Tormeno.Net.Libs {
	public class Observer<T>:iObserver<T> {
		private List<T> path = new List<T>();

		public Observer(Func<Observer<T>, bool> visitor = null, Func<Observer<T>, bool> open = null, Action<Observer<T>> close = null) {
			Visitor = visitor;
			Open    = open;
			Close   = close;
		}

		// Результат работы функции определяет продолжение обхода дерева: false - это глобальный выход, true - продолжение.
		public Func<Observer<T>, bool> Visitor { get; set; }
		public Func<Observer<T>, bool> Open    { get; set; }
		public Action<Observer<T>>     Close   { get; set; }
		
		public T Value { get; private set; } // Текущее значение

		public IEnumerable<T> Path { get { return path; } }
		public T this[int inx] { get { return path[inx]; } }
		public int Depth { get { return path.Count; } }
		public T Parent { get { return path.Count == 0? default(T): path[path.Count-1]; } }

		public bool item (T item) {
			Value = item;
			return Visitor == null ? true : Visitor(this);
		}

		public bool open() {
			bool result = Open != null? Open(this): true;
			if (result) path.Add(Value);
			return result;
		}

		public void close() {
			if (path.Count == 0)
				throw new Exception("Нарушение в структуре обозреваемой сущности.");
			int last = path.Count-1;
			// Value is set back to the node being closed before Close runs, so the callback sees
			// that node both as Value and as the last Path entry.
			Value = path[last];
			if (Close != null) Close(this);
			path.RemoveAt(last);
		}
	}
}
