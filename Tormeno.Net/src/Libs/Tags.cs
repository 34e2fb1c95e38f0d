/*
 * Attaches an optional value to each member of the enum Key. Presence is kept as a bit in a
 * BitSet, and the value in an array slot indexed by the member's integer value, with the array
 * sized to the enum's member count. add, remove and clear update the bit and the slot together,
 * and tryGet and the indexer check the bit before touching the slot.
 */
using System;
using System.Linq;
using System.Text;


namespace Tormeno.Net.Libs {
	// Collection of tags
	public class Tags<Key, Value> where Key : struct, IConvertible, IComparable, IFormattable where Value:IConvertible {
		BitSet<Key> map;
		Value[] values;

		public Tags() {
			this.map = new BitSet<Key>();
			this.values = new Value[map.Capacity];	
		}

		public void clear() {
			map.clear();
			for(int n=0; n<values.Length; ++n) values[n] = default(Value);
		}
		// deep copy from o
		public void copyFrom(Tags<Key,Value> o) {
			this.map.copyFrom(o.map);
			for(int n=0; n<values.Length; n++) this.values[n] = o.values[n];
		}

		public bool contains(Key key) {
			return map.contains(key);
		}

		public void add(Key key, Value value) {
			map.add(key);
			// Adding a key that is already present just overwrites its value.
			values[key.ToInt32(null)] = value;
		}
		public void add(Key key) {
			map.add(key);
			values[key.ToInt32(null)] = default(Value);
		}

		public void remove(Key key) {
			map.remove(key);
			values[key.ToInt32(null)] = default(Value);
		}

		// если тэг установлен, то возвращает значение value и true
		// иначе (тэг не установлен) - возвращает false
		public bool tryGet(Key key, out Value value) {
			if(!map.contains(key)) { value = default(Value); return false; }
			value = this.values[key.ToInt32(null)];
			return true;
		}

		public BitSet<Key> Keys { get { return map; } }

		// если key в промеченных тэгах, то возвращает value, иначе throws
		public Value this[Key key] {
			get {
				if(!map.contains(key)) throw new ArgumentOutOfRangeException();
				return this.values[key.ToInt32(null)];
			}
			set {
				// The setter also throws for an absent key, so add must be called before assigning
				// through the indexer.
				if(!map.contains(key)) throw new ArgumentOutOfRangeException();
				this.values[key.ToInt32(null)] = value;
			}
		}

		public override string ToString() {
			StringBuilder b = new StringBuilder(200);
			bool first = true;
			foreach(var tv in map.enumBits()) {
				if(!first) b.Append(", ");
				first=false;
				// tv.Value is the key's integer value, the same index add used.
				b.Append(tv.Key); b.Append(':'); b.Append(this.values[tv.Value]);
			}
			return b.ToString();
		}
	}

}
