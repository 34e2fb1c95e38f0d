/*
 * Stores a set of members of the enum E as bits of one ulong, where the member with integer value
 * v owns bit v. Single members go through the indexer or add/remove/contains, each of which builds
 * its mask as 1 shifted left by v. Whole sets combine through the BitSet overloads and the |, &
 * and ~ operators, and the operators return new sets. Every constructor chains to the
 * parameterless one, which reads the enum's member count; that count bounds set(), Full and ~.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Tormeno.Net.Libs {
	// Последовательность бит, доступ к которым производится через перечисление.
	public class BitSet<E>  where E : struct, IConvertible, IComparable, IFormattable {
		/// <summary>
		/// Bit v is 1 when the member with value v is in the set; Data reads and writes it
		/// directly.
		/// </summary>
		ulong map;	// текущее значение
		readonly int capacity;	// ёмкость массива

		public BitSet() {
			E e;
			e = default(E);
			e.ToString();
			// Capacity is the number of enum members, so with members valued 0..capacity-1, set()
			// and Full cover exactly them; more than 64 members cannot fit in one ulong and throw
			// below.
			this.capacity = Enum.GetValues(e.GetType()).Length;
			if(capacity > 64) throw new Exception("Число элементов перечисления для BitSet<enum> не может быть больше 64.");
			this.map = 0;
		}

		public BitSet(BitSet<E> o) : this() {
			copyFrom(o);
		}
		public BitSet(params E[] en) : this() {
			add(en);
		}
		public BitSet(ulong data) : this() {
			this.map = data;
		}

		public int Capacity { get { return this.capacity; } }

		public bool Equals(BitSet<E> o) { return this.map == o.map; }

		public override bool Equals(object obj) {
			BitSet<E> o = obj as BitSet<E>;
			if(o == null) return false;
			else return Equals(o);
		}

		public override int GetHashCode() {
			return (int)this.map;
		}


		public BitSet<E> copyFrom(BitSet<E> src) {
			this.map = src.map;
			return this;
		}

		public void clear() { map = 0; }
		/// <summary>
		/// Fills bits 0..capacity-1, e.g. capacity 3 gives (1&lt;&lt;3)-1 = 7; the 64 case is
		/// separate because C# masks a ulong shift count to six bits, so 1&lt;&lt;64 would give 1
		/// rather than 0.
		/// </summary>
		public void set() { map = capacity >= 64 ? ulong.MaxValue : ((ulong)1 << capacity) - 1; }
		public void set(E en) {
			this[en] = true;
		}
		public void set(E en, bool v) { this[en] = v; }

		public bool Empty { get { return map == 0; } }
		public bool Full { get { return map == (capacity >= 64 ? ulong.MaxValue : ((ulong)1 << capacity) - 1); } }

		public bool this[E en] {
			get { return this.contains(en); }
			set {
				if(value) map |= (ulong)1 << en.ToInt32(null);
				else map &= ~((ulong)1 << en.ToInt32(null));
			}
		}

		// вставляет в себя биты из source, установленные в соответствии с mask
		// (то, что в маске ставим 1 - получим значения из source, ставим 0 - в себе оставим старое значение)
		public BitSet<E> insertByMask(BitSet<E> source, BitSet<E> mask) {
			// Example with low four bits: map 1100, source 1010, mask 0110 gives (1100 & 1001) |
			// (1010 & 0110) = 1000 | 0010 = 1010.
			map = (map & ~mask.map) | (source.map & mask.map);
			return this;
		}

		// если bit уже установлен в соответствии со значением, то возвращает true, иначе ставит значение и возвращает false
		public bool checkAndSet(E en, bool value) {
			if(this[en] == value) return true;
			this[en] = value;
			return false;
		}

		public bool contains(E en) { return (map & ((ulong)1 << en.ToInt32(null))) != 0; }
		/// <summary>
		/// True when every bit of en is also set here, so an empty en always gives true.
		/// </summary>
		public bool contains(BitSet<E> en) { return (this.map & en.Data) == en.Data; }
		public bool contains(params E[] set) {
			for(int n=0; n<set.Length; n++)
				if(!this.contains(set[n])) return false;
			return true;
		}
		public BitSet<E> add(E en) {
			map |= (ulong)1 << en.ToInt32(null);
			return this;
		}
		public BitSet<E> add(BitSet<E> o) {
			this.map |= o.map;
			return this;
		}
		public BitSet<E> add(params E[] set) {
			for(int n=0; n<set.Length; n++) add(set[n]);
			return this;
		}
		public BitSet<E> remove(E en) {
			this.map = this.map & ~((ulong)1 << en.ToInt32(null));
			return this;
		}
		public BitSet<E> remove(BitSet<E> o) {
			this.map = this.map & ~o.map;
			return this;
		}
		public BitSet<E> remove(params E[] set) {
			for(int n=0; n<set.Length; n++) remove(set[n]);
			return this;
		}

		public BitSet<E> and(BitSet<E> o) { map &= o.map; return this; }
		/// <summary>
		/// Unlike and(BitSet), this overload leaves this set unchanged and returns a new set
		/// holding only those listed members that this set contains.
		/// </summary>
		public BitSet<E> and(params E[] set) {
			BitSet<E> x = new BitSet<E>();
			for(int n=0; n<set.Length; n++) x[set[n]] = this.contains(set[n]);
			return x;
		}


		public static BitSet<E> operator |(BitSet<E> a, BitSet<E> b) {
			return new BitSet<E>(a.Data | b.Data);
		}
		public static BitSet<E> operator &(BitSet<E> a, BitSet<E> b) {
			return new BitSet<E>(a.Data & b.Data);
		}
		public static BitSet<E> operator ~(BitSet<E> a) {
			// Only the bits below Capacity are inverted; bits above Capacity stay clear.
			return new BitSet<E>(~a.Data & (a.capacity >= 64 ? ulong.MaxValue : ((ulong)1 << a.capacity) - 1));
		}

		/// <summary>
		/// Lets a single enum value be passed wherever a BitSet&lt;E&gt; is expected, as a set
		/// holding just its bit.
		/// </summary>
		public static implicit operator BitSet<E>(E v) {
			return new BitSet<E>((ulong)1 << v.ToInt32(null));
		}

		public override string ToString() {
			E e; e=default(E); e.ToString();
			Type t = e.GetType();
			var names = Enum.GetNames(t);
			var values = Enum.GetValues(t);
			StringBuilder b = new StringBuilder(512);
			for(int n=0; n<values.Length; n++) {
				int val = (int)values.GetValue(n);
				if((map & ((ulong)1 << val)) != 0) {
					b.Append(names[n]);
					if(n+1 != values.Length) b.Append(", ");
				}
			}
			return b.ToString();
		}

		// возвращает битовую маску
		public ulong Data { get { return map; } set { this.map = value; } }

		// перечисляет значащие биты, возвращает их имя enum и значение
		public IEnumerable<KeyValuePair<string,int>> enumBits() {
			E e; e=default(E); e.ToString();
			Type t = e.GetType();
			var names = Enum.GetNames(t);
			var values = Enum.GetValues(t);
			// Yields the name and integer value of each set member; Tags.ToString uses that value
			// as an index into its value array.
			for(int n=0; n<values.Length; n++) {
				int val = (int)values.GetValue(n);
				if((map & ((ulong)1 << val)) != 0) yield return new KeyValuePair<string,int>(names[n], (int)values.GetValue(n));
			}
		}
	}

}
