using System.Collections.Generic;
using System.Linq;

namespace Tormeno.Net.Libs {
	public static class UniqueExtension {
		/// <summary>
		/// Orders by ID ascending; the binary searches below expect the list to be sorted this way.
		/// </summary>
		private class IDComparer : IComparer<iUnique> {
			public int Compare(iUnique x, iUnique y) {
				if (x.ID == y.ID)
					return 0;
				if (x.ID < y.ID)
					return -1;
				return 1;
			}
		}

		public static T getByID<T>(this IEnumerable<T> list, int id) where T : iUnique {
			return list.FirstOrDefault(it => it.ID == id);
		}

		public static IComparer<iUnique> Comparer {
			get { return new IDComparer(); }
		}

		// Бинарный поиск
		public static int binarySearch<T>(this IReadOnlyList<T> list, int id) where T:iUnique {
			int count = list.Count;
			int s = 0;
			int e = count;
			int m=0, lm = 0;
			
			if (count == 0) return -1;
			while (true) { // Бесконечный цикл, выход из которого только когда найдено значение или это значение достоверно отсутствует (те границы поиска сошлись).
				m = (e-s)/2+s;
				T obj = list[m];
				if (obj.ID == id)
					return m;
				if (lm == m)
					return -1;
				lm = m;
				if (obj.ID < id)
					s = m;
				else
					e = m;
			}
		}

		/// <summary>
		/// When id is absent, returns the index of the first element with a greater ID, or -1 if
		/// there is none; for IDs 10,20,30 and id 15 the last probe is 10 at index 0, so it returns
		/// 1.
		/// </summary>
		public static int binarySearchGE<T>(this IReadOnlyList<T> list, int id) where T:iUnique {
			int count = list.Count;
			int s = 0;
			int e = count;
			int m=0, lm = 0;
			
			if (count == 0) return -1;
			while (true) {
				m = (e-s)/2+s;
				T obj = list[m];
				if (obj.ID == id)
					return m;
				if (lm == m) {
					if (obj.ID < id)
						m++;
					if (m >= list.Count)
						return -1;
					return m;
				}
				lm = m;

				if (obj.ID < id)
					s = m;
				else
					e = m;
			}
		}
	}
}
