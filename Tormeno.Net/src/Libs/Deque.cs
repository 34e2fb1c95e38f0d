using System;
using System.Collections;
using System.Collections.Generic;


namespace Tormeno.Net.Libs {

	public class QueueOverflowException: Exception { // в очередь больше не влезет

		public QueueOverflowException(string txt) : base(txt) {
		}
		public QueueOverflowException() {
		}
	}

	// Double-ended queue - двусторонняя очередь
	// http://ru.wikipedia.org/wiki/%D0%94%D0%B2%D1%83%D1%81%D1%82%D0%BE%D1%80%D0%BE%D0%BD%D0%BD%D1%8F%D1%8F_%D0%BE%D1%87%D0%B5%D1%80%D0%B5%D0%B4%D1%8C
	// Круговой буфер фиксированной длины, с поддержкой доступа как последнему вошедшему, так и первому
	// в отличии от очереди, при переполнении буфера бросает исключение
	public class Deque<T> : IEnumerable<T>, IEnumerable, iQueue<T> where T : IEquatable<T> {
		T[] array;
		int head;
		int tail;

		/// <summary>
		/// head is where the next push writes and tail is the oldest element; Length tells full
		/// from empty when head == tail.
		/// </summary>
		public Deque(int capacity) {
			array = new T[capacity];
			this.clear();
		}

		// количество элементов в очереди
		public int Length { get; private set; }

		public bool Full { get { return Length == Capacity; } }
		public int Capacity { get { return array.Length; } }
		public bool Empty { get { return Length == 0; } }

		public void clear() { 
			head = 0;
			tail = 0;
			Length = 0;
		}

		// только читает
		public T peek() {
			// An empty deque throws here too, with the same overflow exception type as a full one.
			if(Empty) throw new QueueOverflowException("Try access to empty collection");
			return array[tail];
		}
		// записываем в конец (последний записанный)
		// данные сдвигаются вниз (tail в 0, потом up)
		//	array := | |2|1|0| |    next->   | | |3|2|1| |
		public void push(T v) {
			if(Full) throw new QueueOverflowException("Deque buffer size exceeded");
			array[head] = v;
			Length++;
			if(++head >= array.Length) {
				head = 0;
			} 
		}

		// читает значение и стирает
		public T pop() {
			if(Empty) throw new QueueOverflowException("Try access to empty collection");
			T r = array[tail];
			// The freed slot is reset so the array keeps no reference to the removed item.
			array[tail] = default(T);
			if(++tail >= array.Length) {
				tail = 0;
			}
			--Length;
			return r;
		}


		public T peek_back() {
			if(Empty) throw new QueueOverflowException("Try access to empty collection");
			int idx = head-1;
			if(idx < 0) idx = array.Length-1;
			return array[idx];
		}
		public void push_front(T v) {
			if(Full) throw new QueueOverflowException("Deque buffer size exceeded");
			// tail is moved back first, so the new element becomes index 0 of the indexer.
			if(--tail < 0) tail = array.Length - 1;
			array[tail] = v;
			++Length;
		}

		public T pop_back() {
			if(Empty) throw new QueueOverflowException("Try access to empty collection");
			// head points past the newest element, so it is moved back before reading.
			if(--head < 0) head = array.Length -1;
			T r = array[head];
			array[head] = default(T);
			--Length;
			return r;
		}
//-------------------------
		// возвращает value из очереди, но не удаляет
		// inx - любой индекс из буфера
		public T this[int inx] {
			get { 
				if(inx >= Length) throw new System.ArgumentOutOfRangeException();
				// Index 0 is the oldest element (tail), and the modulo handles wrapping; negative
				// inx is not checked.
				return array[(inx + tail)%array.Length];
			}
			set {
				if(inx >= Length) throw new System.ArgumentOutOfRangeException();
				array[(inx + tail) % array.Length] = value;
			}
		}

		// find the first element with pattern
		public int find(T obj) {
			int ln = Length;
			int i = tail;
			
			for(int n=0; n<ln; ++n) {
				// Equals is called on the stored item, so a null reference element throws.
				if(array[i++].Equals(obj)) return n;
				if(i >= Capacity) i = 0;
			}
			return -1;
		}

		//-------------------------------
		public IEnumerator<T> GetEnumerator() => new Iterator(array, tail, Length, Capacity);
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		/// <summary>
		/// The enumerator reads the live array, so pushes or pops during enumeration change what it
		/// returns.
		/// </summary>
		class Iterator : IEnumerator<T> {
			T[] buff;
			readonly int start;
			readonly int length;
			readonly int capacity;
			int index;
			int iter_count;

			public Iterator(T[] buff, int start, int length, int capacity) {
				this.buff = buff;
				this.start = start;
				this.length = length;
				this.capacity = capacity;
				this.Reset();
			}
			public T Current { get => buff[index]; }

			public void Dispose() { buff = null; }
			object IEnumerator.Current => Current;

			public bool MoveNext() {
				// index starts at start-1, so the first MoveNext lands on start.
				if(++index >= capacity) index = 0;
				return iter_count++ < length;
			}

			public void Reset() {
				index = start - 1;
				iter_count = 0;
			}
		}
	}

}
