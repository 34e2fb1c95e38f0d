/*
 * Picks items at random with probability proportional to their absolute weights; roll leaves the
 * chosen item in place, while pop removes it.
 */
using System;
using System.Collections.Generic;

namespace Tormeno.Net.Libs {

	public class Roulette<T> {
		private float weight_acc;
		private Random rnd;
		private List<KeyValuePair<float, T>> items = new List<KeyValuePair<float, T>>();

		public Roulette(int seed = 0) {
			rnd = new Random(seed == 0 ? (int)DateTime.Now.Ticks : seed);
			clear();
		}

		public IReadOnlyList<KeyValuePair<float, T>>  Items { get { return items; } }
		public bool Empty { get { return items.Count == 0; } }

		public void add(T item, float weight) {
			weight = Math.Abs(weight);
			weight_acc += weight;
			items.Add(new KeyValuePair<float, T>(weight, item));
		}

		public T roll() {
			if (Empty) throw new InvalidOperationException("Нет ставок на рулеточке");
			int inx = _roll();
			return items[inx].Value;
		}

		public T pop() {
			if (Empty) throw new InvalidOperationException("Нет ставок на рулеточке");
			int index = _roll();
			KeyValuePair<float, T> item = items[index];
			removeAt(index);
			return item.Value;
		}

		public void clear() {
			weight_acc = 0;
			items.Clear();
		}

		private int _roll() {
			// Draws a point in [0, weight_acc) and subtracts the weights in list order until the
			// point reaches zero or below. With weights 1 and 3 and a point of 2.5, the point
			// becomes 1.5 and then -1.5, so index 1 is chosen. If rounding leaves it above zero
			// after every weight, the last index is returned.
			float value = (float)rnd.NextDouble() * weight_acc;
			for (int i = 0; i < items.Count; i++) {
				value -= items[i].Key;
				if (value <= 0) return i;
			}
			return items.Count - 1;
		}

		private void removeAt(int inx) {
			int last = items.Count - 1;
			weight_acc -= items[inx].Key;
			// Moves the last entry into the gap, so the order of items changes.
			items[inx] = items[last];
			items.RemoveAt(last);
		}

	}
}
