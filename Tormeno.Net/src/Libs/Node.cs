using System;
using System.Collections.Generic;

namespace Tormeno.Net.Libs {
	/*
				root<--|
					| .Child
					V
					 o<-->o<-->o<-->o
						  |
						  V            ^
						 o<-->o<-->o<--|
								 |
								 V            ^
								o<-->o<-->o<--|

	*/
	public class Node<T>: iNode<T> where T:class {
		public Node(T v = null) {
			Value = v;
		}

		public iNode<T> Parent { get; set; }
		public iNode<T> Next   { get; set; }
		public iNode<T> Prev   { get; set; }
		public iNode<T> Child  { get; set; }

		public T Value { get; set; }

		/// <summary>
		/// Splices a whole chain after this node; every node in it is given this node's parent and
		/// the chain's tail is linked to the old Next.
		/// </summary>
		public iNode<T> insertAfter (iNode<T> list) {
			if (list == null)
				throw new ArgumentNullException("list");
			list.Prev = this;
			iNode<T> t = list;
			while (true) {
				t.Parent = Parent;
				if (t.Next == null)
					break;
				t = t.Next;
			}
			if (Next != null)
				Next.Prev = t;
			t.Next = Next;
			Next = list;
			return list;
		}

		// Может применяться последовательно штук десять раз. Но делать потом insertAfter после этой функции, она вернет не то, что вы ожидаете, а указатель на активный.
		public iNode<T> insertBefore(iNode<T> list) { // Может внесистемно что-то менять в родителе. Возвращает свою новую позицию
			if (list == null)
				throw new ArgumentNullException("list");
			/* Выглядит это так:
					Parent { Child      --> Node1
									List          List++
								 Node1<-->....<-->NodeN
									Prev         Next--> Node2
								 NodeN<-->Node2<-->....
				Он берет родительский список, и переносит всю точку в первый элемент добавляемого списка. А вам возвращает свою новую позицию.
				Имейте ввиду.
			*/
			if(Parent != null && Parent.Child == this)
				Parent.Child = list;
			else {
				list.Prev = Prev;
				if (Prev != null)
					Prev.Next = list;
			}
			iNode<T> t = list;
			while (true) {
				t.Parent = Parent;
				if (t.Next == null)
					break;
				t = t.Next;
			}
			t.Next = this;
			Prev = t;
			return list;
		}

		/// <summary>
		/// Detaches node first, then puts it at the front of this node's children, so add() puts
		/// items in reverse order.
		/// </summary>
		public iNode<T> add(iNode<T> node) {
			if (node == null)
				throw new ArgumentNullException("node");
			node.dettach();
			node.Parent = this;
			node.Next = Child;
			node.Prev = null;
			if (Child != null)
				Child.Prev = node;
			Child = node;
			return node;
		}

		/// <summary>
		/// Afterwards the node has no links but keeps its own Child subtree.
		/// </summary>
		public iNode<T> dettach() { // Отрезает текущий элемент, и выбрасывает из родительского списка
			if (Parent != null && Parent.Child == this)
				Parent.Child = Next;
			if (Next != null)
				Next.Prev = Prev;
			if (Prev != null)
				Prev.Next = Next;
			Next = null;
			Prev = null;
			Parent = null;
			return this;
		}

		/// <summary>
		/// Cuts this node and every sibling after it away from Prev and the parent; those nodes
		/// keep their Next links.
		/// </summary>
		public iNode<T> split()  { // Просто отрезает. Не лезет никуда.
			// Если мы - лидер, то дочерний список снимаем, а если нет, то оставляем.
			if (Parent != null && Parent.Child == this)
				Parent.Child = null;
			if (Prev != null) Prev.Next = null;
			Prev = null;
			for (iNode<T> it=this; it!=null; it = it.Next)
				it.Parent = null; // Всех с нами рвем
			return this;
		}
	}
}
