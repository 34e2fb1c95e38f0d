using System;
using System.Collections;
using System.Collections.Generic;


namespace Tormeno.Net.Libs {
	// Круговой буфер фиксированной длины с поддержкой доступа к элементам как по индексному доступу. как по очереди. как по двусвязному списку.
	// Будут записываться данные до тех пор пока не заполнится буфер, после — данные будут записываться на место старых
	//+-------+----------x------x-------+
	//| | |2|1|0| | | |... |z|z|y|y|x| |
	//+-------+----------x------x-------+
	//  |      -> head       -> tail
	// Индексный доступ к данным potato[z] = 3, potato[0] = x
	public class SerialCollection : iSerialCollection {
		byte[] buff;
		int capacity;
		int head;
		int tail;

		public SerialCollection(int capacity = 1024) {
			buff = new byte[capacity];
			this.capacity = capacity;
			this.clear();
		}

		/// <summary>
		/// head == tail means empty, so one slot stays unused and at most Capacity-1 bytes are
		/// held.
		/// </summary>
		public bool Empty { get { return head == tail; } }

		public bool Full { get { return head + 1 == tail || (tail == 0 && head == (Capacity - 1)); } }
		public int Capacity { get { return capacity; } }
		/// <summary>
		/// For capacity 8, tail 6, head 2 the length is 8-6+2 = 4.
		/// </summary>
		public int Length { get { if (head < tail) { return Capacity - tail + head; } else { return head - tail; } } }

		// только описатели в массиве
		public byte this[int inx] {
			get { return buff[(inx + tail) % this.Capacity]; }
			set { buff[(inx + tail) % this.Capacity] = value; }
		}

		public void clear() {
			head = 0;
			tail = 0;
		}

		// удаляет data из начала (если count > length, то данные не будут удалены) - возвращает оставшуюся длину
		public int drop(int count) {
			// A non-positive count removes nothing and returns 0 rather than the remaining length.
			if(count <= 0) return 0;
			int ln = this.Length;
			// Dropping all or more than is held empties the buffer and returns the old length.
			if(count >= ln) { clear(); return ln; }
			tail = (tail + count) % this.Capacity;
			return ln - count;
		}

		public int read(byte[] dest, int offset, int count) {
			int ln = this.Length;
			if(count > ln) count = ln;
			// count_h is the part up to the end of the array; the rest wraps to index 0.
			int count_h = (count + tail < capacity) ? count : capacity - tail;

			for(int n=0; n<count_h; n++) dest[offset++] = buff[tail++];

			if(tail >= capacity) tail = 0;
			for(int n=0; n<count-count_h; n++) dest[offset++] = buff[tail++];
			return count;
		}

		public int write(byte[] src, int offset, int count) {
			int ln = Length;
			// Only the last capacity bytes of src are kept and the buffer is left full, with the
			// last one written counted as empty, so Length becomes capacity-1.
			if(count >= capacity) {
				tail = 0;
				head = capacity-1;
				offset = offset+count-capacity;
				for(int n=0; n<capacity; n++) buff[n] = src[offset++];
			} else {
				int count_h = (count + head < capacity) ? count : capacity - head;

				for(int n=0; n<count_h; n++) buff[head++] = src[offset++];

				if(head >= capacity) head = 0;
				for(int n=0; n<count-count_h; n++) buff[head++] = src[offset++];
				// When the data overruns the old bytes, tail is moved next to head and the oldest
				// data is lost.
				if(ln+count >= capacity) tail = (head+1) % capacity;
			}
			return count;
		}


		// copy data from src flow into object
		public int copyFrom(iFlow src, int count = -1) {
			int r = 0;
			// Despite its name this holds the used length; the space left is Capacity-1-free.
			int free = Length;
			if(count < 0) count = Capacity-1-free;
			else count = Math.Min(count, Capacity-1-free);
			if(count <= 0) return 0;

			if(count+head < capacity) {
				r = src.read(buff, head, count);
				head += r;
			} else {
				int count_h = capacity-head;
				r = src.read(buff, head, count_h);
				// The wrapped part is read only if the first read filled to the end of the array.
				if(r == count_h) r += src.read(buff, 0, count-count_h);
				head = (head+r)%capacity;
			}
			return r;
		}

		// когда два круга, то или head == tail означают пустоту, или head == Capacity. В первом случае при чтении данные не вычитаются. Во втором случае - данные будут считаны
		public int pop() {
			if(Empty) return -1;
			var v = buff[tail++];
			if(tail >= capacity) tail = 0;
			return v;
		}

		public int peek() {
			if(Empty) return -1;
			return buff[tail];
		}

		// перезаписывает данные (tail) на которые указывает голова и смещает,
		// head move inc circle with rewriting data in the end by ptr tail. Always fit
		public bool push(byte value) {
			// Always succeeds: when the buffer is full the oldest byte is overwritten by moving
			// tail forward.
			buff[head++] = value;
			if(head >= capacity) head = 0;
			if(head == tail) {
				tail++;
				if(tail >= capacity) tail = 0;
			}
			return true;
		}

		//------------------------------
		// возвращает последний помещённый уа очередь data
		public int pop_back() {
			if(Empty) return -1;
			if(--head < 0) head = Capacity-1;
			return buff[head];
		}

		public int peek_back() {
			if(Empty) return -1;
			int val = head-1;
			if(val < 0) val = Capacity-1;
			return buff[val];
		}

		// tail move dec. circle with rewriting.
		public bool push_front(byte val) {
			if(--tail < 0) tail = Capacity-1;
			buff[tail] = val;
			// If the front write reaches head, the newest byte is dropped by moving head back.
			if(head == tail) {
				head--;
				if(head < 0) head = Capacity-1;
			}
			return true;
		}
		public IEnumerator<byte> GetEnumerator() => new Iterator(buff, tail, Length, capacity);
		/// <summary>
		/// The iterator takes Length at creation, so later writes are not seen in its count.
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		//-------------------
		class Iterator : IEnumerator<byte> {
			byte[] buff;
			readonly int start;
			readonly int length;
			readonly int capacity;
			int index;
			int iter_count;

			public Iterator(byte[] buff, int start, int length, int capacity) {
				this.buff = buff;
				this.start = start;
				this.length = length;
				this.capacity = capacity;
				this.Reset();
			}
			public byte Current { get => buff[index]; }

			public void Dispose() { buff = null; }
			object IEnumerator.Current => Current;

			public bool MoveNext() {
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
