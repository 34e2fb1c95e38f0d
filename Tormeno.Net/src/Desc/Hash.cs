/*
 * Running 64-bit hash built by CRC64 accumulation. Each add overload reduces its value to 32-bit
 * words and folds them into the state, which starts from Seed after reset.
 */
using System;
using Tormeno.Net.Libs;

namespace Tormeno.Net.Desc {
	public class Hash : IEquatable<Hash> {
		private ulong hash;

		public ulong Value { get { return hash; } }
		/// <summary>
		/// True while the state equals the seed, as it does right after construction or reset.
		/// </summary>
		public bool isZero { get { return hash == 0x55AAFEUL; } }

		public const long Seed = 0x55AAFEL;
		

		public void reset()
		{
			hash = 0x55AAFEUL;
		}

		public Hash()
		{
			reset();
		}

		public void add(bool v)
		{
			// true is fed as (uint)-1, that is 0xFFFFFFFF, and false as 17.
			CRC64.accumulate(ref hash, (uint) (v ? -1 : 17));
		}
		
		public void add(byte v)
		{
			CRC64.accumulate(ref hash, v);
		}

		public void add(int v)
		{
			CRC64.accumulate(ref hash, (uint)v);
		}

		public void add(long v)
		{
			// High word first, then low: 0x0000000100000002 feeds 1, then 2.
			CRC64.accumulate(ref hash, (uint)(v >> 32));
			CRC64.accumulate(ref hash, (uint)v);
		}

		public void add(double v)
		{
			add(BitConverter.DoubleToInt64Bits(v));
		}

		public void add(object v)
		{
			CRC64.accumulate(ref hash, (uint) (v == null ? 0 : v.GetHashCode()));
		}
		public void add(Hash v)
		{
			add((double) (v?.Value ?? 0));
		}
		public void add(string v)
		{
			CRC64.accumulate(ref hash, (uint)(v == null ? 0 : v.GetHashCode()));
		}
		public void add(iType v)
		{
			CRC64.accumulate(ref hash, v == null ? 0 : (uint)v.getTypeHash());
		}

		public bool Equals(Hash other)
		{
			return hash == other.hash;
		}
	}
}
