using System;

namespace Tormeno.Net.Libs {
	// Очередь с таймером того, кого нужно выбрасывать
	public class DelayQueue<T> : iSyncObject where T: IEquatable<T> {
		#region Строение
		// Копия в ready_que
		private Deque<T> ready_que;

		// Задержанная очередь, и соответствующий тайминг
		private T[] wait_list; 
		private int[] timer_list;
		private int wait_count; // Текущая глубина очереди

		public DelayQueue(int capacity) {
			Capacity = capacity;

			ready_que = new Deque<T>(capacity);

			wait_list = new T[capacity];
			timer_list = new int[capacity];
		}
		#endregion

		#region Определения и свойства
		public int Capacity { get; private set; }
		public bool Full { get { return Length == Capacity; } }
		public bool Empty { get { return Length == 0; } }
		public int Length { get { return wait_count + ready_que.Length; } }
		public int DelayedCount { get { return wait_count; } }
		public int ReadyCount { get { return ready_que.Length; } }
		#endregion

		#region Внешние методы
		public void clear() {
			for (int i=0; i<wait_count; i++)
				wait_list[i] = default(T);
			for (int i = 0; i < ready_que.Length; i++)
				ready_que[i] = default(T);
			wait_count = 0;
			ready_que.clear();
		}

		public void drop() {
			ready_que.clear();
		}

		public T pop() {
			if (ready_que.Empty) return default(T);
			return ready_que.pop();
		}

		/// <summary>
		/// Capacity counts waiting and ready items together.
		/// </summary>
		public void push (T o, int timeout) {

			if (Length >= Capacity) throw new QueueOverflowException();

			wait_list[wait_count] = o;
			timer_list[wait_count] = timeout;
			wait_count++;
		}

		/// <summary>
		/// When full, frees one place: with all slots waiting (ready is then empty) it drops the
		/// entry with the least time left; otherwise it drops the oldest ready item.
		/// </summary>
		public void forced_push(T o, int timeout) { // Входит в перегрузке метода, пытается перетащить как можно больше в ready_que
			if (Length >= Capacity) {
				if (wait_count >= Capacity) { // Вытаскиваем наименее ценное
					int dt = int.MaxValue;
					int ind = -1;
					for (int i = 0; i < wait_count; i++) {
						if (timer_list[i] < dt) {
							dt = timer_list[i];
							ind = i;
						}
					}
					if (!ready_que.Empty) {
						ready_que.pop();
						ready_que.push(wait_list[ind]);
					}
					removeAt(ind);
				} else {
					ready_que.pop();
				}
			}
			push(o, timeout);
		}

		public T remove(T obj, Func<T, T, bool> comparer) {
			for (int i=0; i<wait_count; i++) {
				if (comparer(wait_list[i], obj)) {
					T result = wait_list[i];
					removeAt(i);
					return result;
				}
			}
			return default(T);
		}

		public T remove(T obj) {
			for (int i=0; i<wait_count; i++) {
				if (wait_list[i].Equals(obj)) {
					T result = wait_list[i];
					removeAt(i);
					return result;
				}
			}
			return default(T);
		}

		public int find(T obj) { 
			for (int i=0; i<wait_count; i++)
				if (wait_list[i].Equals(obj))
					return i;
			return -1;
		}

		/// <summary>
		/// A timer that reaches zero or below moves its item to ready; i-- re-checks the entry
		/// moved into its slot by removeAt.
		/// </summary>
		public void tick(int dt) {
			if (dt == 0) return;
			for (int i=0; i<wait_count; i++) {
				timer_list[i] -= dt;
				if (timer_list[i] <= 0) { // Вытаскиваем наружу
					ready_que.push(wait_list[i]);
					removeAt(i);
					i--;
				}
			}
		}
		#endregion

		#region Внутренние методы
		/// <summary>
		/// Swap-remove: the last entry fills the gap, so the order of waiting entries changes.
		/// </summary>
		private void removeAt(int index) {
			wait_count--;
			if (wait_count == 0) {
				wait_list[index] = default (T);
				return;
			}

			wait_list[index] = wait_list[wait_count];
			timer_list[index] = timer_list[wait_count];
		}
		#endregion

	}
}
