/*
 * Keeps a moving sum of the last Capacity values in a ring buffer, and add subtracts the value it
 * overwrites. With capacity 3, adding 1, 2, 3, 4 gives a sum of 9 and an Avg of 3. Items yields
 * the newest value first.
 */
using System.Collections.Generic;

namespace Tormeno.Net.Libs {
	public class Histogram {
		private int[] hist;
		private long sum;
		private int head, count;

		public Histogram (int capacity) {
			hist = new int[capacity];
			clear();
		}

		public int Capacity { get { return hist.Length; } }
		public int Length { get { return count; } }
		public long Acc { get { return sum; } }
		public long Avg { get { return count==0?0:sum/count; } }
		public IEnumerable<int> Items { get {
			int inx = head;
			for (int i=0; i<count; i++) {
				inx--;
				if (inx < 0) inx = (hist.Length-1);
				yield return hist[inx];
			}
		}}
		public long add(int v) {
			sum += v;
			sum -= hist[head];
			hist[head] = v;
			head++;
			if (head >= Capacity) head = 0;
			if (count < Capacity) count++;
			return sum;
		}

		public void clear() {
			head = 0;
			sum = 0;
			count = 0;
			for (int i=0; i<hist.Length; i++)
				hist[i] = 0;
		}
	}

}
