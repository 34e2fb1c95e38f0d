using System;
using System.Collections.Generic;

namespace Tormeno.Net.Libs
{
	/// <summary>
	/// Set of enum values kept as bits of a 64-bit mask (bit n for the value n).
	/// </summary>
	public class EnumSet<T> where T : struct, Enum
	{
		public EnumSet(ulong mask = 0) { Mask = mask; }

		public ulong Mask { get; set; }

		static ulong bit(T v) { return 1ul << (int)Convert.ToInt64(v); }

		public EnumSet<T> add(T v) { Mask |= bit(v); return this; }
		public EnumSet<T> remove(T v) { Mask &= ~bit(v); return this; }
		public bool contains(T v) { return (Mask & bit(v)) != 0; }
		public bool Empty { get { return Mask == 0; } }

		public IEnumerable<T> Items
		{
			get
			{
				foreach (T v in Enum.GetValues(typeof(T)))
					if (contains(v)) yield return v;
			}
		}

		public override string ToString() { return string.Join(",", Items); }
	}

	/// <summary>
	/// Collects values and gives the set once done.
	/// </summary>
	public class EnumSetBuilder<T> where T : struct, Enum
	{
		readonly EnumSet<T> set = new EnumSet<T>(0);

		public EnumSetBuilder<T> add(T v) { set.add(v); return this; }

		/// <summary>
		/// By name (case ignored); an unknown name throws.
		/// </summary>
		public EnumSetBuilder<T> add(string name) { return add((T)Enum.Parse(typeof(T), name, true)); }

		public EnumSet<T> done() { return new EnumSet<T>(set.Mask); }
	}
}
