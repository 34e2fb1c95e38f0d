/*
 * Holds a union instance, a fixed-point scalar type with its instance, and a set of line-oriented
 * parser nodes. UnionInstance keeps one child instance per alternative of its StructType but
 * serializes only the selected one: first its index byte, and for abstract types a length byte
 * before that. FixedPointType owns the limits, precision and byte layout and does the binary and
 * text conversion, while FixedPointInstance holds a double and hands serialization back to its
 * type. Each IfcNode subclass runs a small state machine: tryProcess claims a statement by a
 * token, push takes the following tokens until a line end, and save writes the result as nodes
 * into the host's write stream.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using Tormeno.UDDB.Libs;

namespace Tormeno.UDDB 
{
	/// <summary>
	/// Keeps one child instance for every alternative of its StructType, and an index that says
	/// which one is current. Only the current child is serialized.
	/// </summary>
	public class UnionInstance: Instance
	{
		/// <summary>
		/// The key for the selected index in the text form, which reads like {__item_index__:1,
		/// value:...}. serialize(StringStream) writes this key and deserialize(StringStream)
		/// requires it, so changing it changes both sides.
		/// </summary>
		const string cItemIndexFieldName = "__item_index__";
		
		StructType type;
		List<Instance> items;
		/// <summary>
		/// The position in items of the current alternative. The constructor sets it to 0, so a new
		/// union starts with its first alternative.
		/// </summary>
		int item_index;
		
		public UnionInstance(StructType t): base(t)
		{
			type = t; item_index = 0;
			
			// Builds one child per item of the type, in the type's order, so that items[i] always
			// matches type[i]. Each child takes the item's name, which the name-based lookups rely
			// on, and the item itself as its ItemObject.
			items = new List<Instance>(type.ItemCount);
			for(int i = 0; i < type.ItemCount; i++)
			{
				Instance inst = Instance.create(this, type[i].Type);
				inst.Name = type[i].Name;
				items.Add(inst);
				inst.ItemObject = type[i];
			}
		}
		
		public override Type Type { get {  return type;  } }
		/// <summary>
		/// A union has no scalar value, so Integer and Real throw on both get and set. Use Value to
		/// reach the current alternative.
		/// </summary>
		public override long Integer { get { throw new Exception("The method or operation is not implemented."); }	set { throw new Exception("The method or operation is not implemented."); } }
		public override double Real  { get {  throw new Exception("The method or operation is not implemented.");  } set { throw new Exception("The method or operation is not implemented."); } }
		
		public int SelectedItemIndex
		{
			get { return item_index; }
			// Only the upper bound is checked. With 3 items, setting 3 throws
			// ArgumentOutOfRangeException and leaves the old index in place.
			set 
			{
				if (value >= items.Count)
				{
					throw new ArgumentOutOfRangeException("Union " + this.Type.Name + " имеет меньше " + value + " элементов");
				}
				item_index = value;
			}
		}
		
		public string SelectedItemName
		{
			// Returns null for a union with no items. Otherwise it returns the name of
			// items[item_index].
			get 
			{
				if (items.Count != 0)
				{
					return items[item_index].Name;
				}
				return null;
			}
			// Scans the items in order and selects the first one whose name matches. If none
			// matches it throws and the index stays unchanged.
			set 
			{
				int inx = 0;
				foreach(Instance inst in items)
				{
					if (inst.Name == value)
					{
						item_index = inx;
						return;
					}
					inx++;
				}
				throw new ArgumentOutOfRangeException("Union " + this.Type.Name + " не имеет элемента с именем " + value);
			}
		}
		
		public Instance Value 
		{
			// Returns null only when the union has no items. Serialization calls this without a
			// null check.
			get
			{
				if (items.Count == 0)
				{
					return null;
				}
				return items[SelectedItemIndex];
			}
		}
		
		public override string String
		{ 
			// Produces the human-mode text form of the whole union, including the index key, by
			// serializing into a StringStream.
			get 
			{
				StringStream st = new StringStream();
				st.HumanMode = true;
				this.serialize(st);
				return st.ToString();
			}
			// Any parse failure from tryParse is discarded here. The union keeps whatever state
			// deserialize reached before it stopped.
			set 
			{
				this.tryParse(value);
			}
		}
		
		/// <summary>
		/// Puts the text into a human-mode StringStream and runs the text deserializer on it. The
		/// result is true only when the whole {__item_index__:..., value:...} form parsed.
		/// </summary>
		public override bool tryParse(string val)
		{
			StringStream st = new StringStream();
			st.HumanMode = true;
			st.push(val);
			return this.deserialize(st);
		}
		
		/// <summary>
		/// Resets only the current alternative to its default. The selected index is left as it is.
		/// </summary>
		public override void resetToDefault()
		{
			if (Value != null)
			{
				Value.resetToDefault();
			}
		}
		
		/// <summary>
		/// Returns null for an out-of-range index instead of throwing. Unlike SelectedItemIndex,
		/// this also rejects negative values.
		/// </summary>
		public override Instance this[int inx] { get { if (inx >= ItemCount || inx < 0) return null; return items[inx]; } }
		public override Instance this[string item_name] 
		{ 
			// Returns the first child with a matching name, or null when there is none.
			get 
			{
				foreach(Instance c in items)
				{
					if (c.Name == item_name)
					{
						return c;
					}
				}
				return null; 
			} 
		}
		/// <summary>
		/// The number of alternatives is fixed by the type at construction, so setting it throws.
		/// </summary>
		public override int ItemCount { get { return items.Count; } set { throw new Exception("The method or operation is not implemented."); } }
		
		/// <summary>
		/// Binary layout: for abstract types a length byte comes first, then the index byte, then
		/// the selected item's bytes. The length byte counts what follows it. If the index is out
		/// of range, the value is not read but the length check still runs, and the method returns
		/// false.
		/// </summary>
		public override bool deserialize(BinaryStream st)
		{
			bool result = true;
			
			byte abstract_size = 0;
			int abstract_offs = 0;
			if (type.Flags.contains(Type.TypeFlags.Abstract))
			{
				// abstract_offs records the read position just after the length byte, so that the
				// difference at the end covers the index byte plus the value bytes.
				abstract_size = st.pop_byte();
				abstract_offs = st.ReadPosition;
			}
			
			byte index = st.pop_byte();
			
			if (index >= items.Count)
			{
				result = false;
			}
			else
			{
				SelectedItemIndex = index;
				if (Value.deserialize(st) == false)
				{
					result = false;
				}
			}
			
			// Checks that exactly the announced number of bytes was used. For example, a length
			// byte of 5 with a 4-byte value passes, because 1 index byte plus 4 value bytes is 5.
			if (type.Flags.contains(Type.TypeFlags.Abstract))
			{
				if (abstract_size != st.ReadPosition - abstract_offs)
				{
					result = false;
				}
			}
			
			return result;
		}
		
		/// <summary>
		/// Writes the same layout that deserialize(BinaryStream) reads. Serialization continues
		/// after a failed value write, so the stream still gets its length byte patched.
		/// </summary>
		public override bool serialize(BinaryStream st)
		{
			bool result = true;
			
			int abstract_offs = 0;
			if (type.Flags.contains(Type.TypeFlags.Abstract))
			{
				// Reserves a zero placeholder for the length byte. Its real value is only known
				// after the value has been written.
				abstract_offs = st.WritePosition;
				st.push_byte(0x00);
			}
			
			// The index is written as a single byte, so only the low 8 bits of SelectedItemIndex
			// are stored.
			st.push_byte((byte)SelectedItemIndex);
			
			if (Value.serialize(st) == false)
			{
				result = false;
			}
			
			if (type.Flags.contains(Type.TypeFlags.Abstract))
			{
				// Patches the placeholder with the number of bytes after it. Example: the
				// placeholder goes at 10, the index byte at 11 and a 4-byte value at 12..15, so
				// WritePosition is 16 and the byte becomes 16 - 10 - 1 = 5. The cast keeps only
				// the low 8 bits.
				st[abstract_offs] = (byte)(st.WritePosition - abstract_offs - 1);
			}
			
			return result;
		}
		
		/// <summary>
		/// Parses {__item_index__:N, value:&lt;item text&gt;}. The index must lie in [0,
		/// items.Count) and is applied before the value is parsed, so the value goes into the
		/// chosen alternative. Any mismatch returns false at once, and the selection may already
		/// have changed by then.
		/// </summary>
		public override bool deserialize(StringStream st)
		{
			String tok;
			if (st.pop_token(out tok)!=StringStream.Token.StructOpenBracket)return false;
			if (st.pop_token(out tok)!=StringStream.Token.Token) return false; // referce to   UnionInstance.cItemIndexFieldName
			if (tok != cItemIndexFieldName)  return false; 
			st.skip_char(':');
			int inx;
			if (st.try_pop_int(out inx)==false)  return false;
			if (inx<0 || inx>=items.Count) return false;
			SelectedItemIndex = inx;
			st.skip_char(',');
			
			// The key of the second field must literally be "value", which matches the text that
			// serialize(StringStream) writes.
			if (st.pop_token(out tok)!=StringStream.Token.Token)  return false;
			if (tok != "value")  return false; 
			st.skip_char(':');
			if (Value.deserialize(st)==false)  return false;
			
			st.skip_char('}');
			return true;
		}
		
		
		/// <summary>
		/// Writes the form that deserialize(StringStream) expects. The ", value:" literal carries
		/// the separator and the second key together.
		/// </summary>
		public override bool serialize(StringStream st)
		{
			st.push("{");
			st.push(cItemIndexFieldName);
			st.push(":");
			st.push(item_index);
			st.push(", value:");
			if (Value.serialize(st)==false) return false;
			st.push('}');
			return true;
		}
		
		/// <summary>
		/// Reports offsets to builder. With a null index it reports the layout of the whole union.
		/// With an index stack it pops the union member index and reports the offset up to that
		/// member. Remaining indices are passed on into the selected child.
		/// </summary>
		public override bool _offset_walker(iOffsetExtractor builder, Stack<int> index)
		{
			if (index == null)
			{
				// An abstract union's size depends on its content, so its layout is reported as
				// one indirect offset, -1, rather than walking the children.
				if (type.Flags.contains(Type.TypeFlags.Abstract))
				{
					builder.indirect_offset(-1);
				}
				else
				{
					foreach(Instance i in items)
					{
						i._offset_walker(builder, null);
					}
				}
			}
			else
			{
				if (type.Flags.contains(Type.TypeFlags.Abstract))
				{
					// Skips the length byte that abstract unions carry before the index byte.
					builder.const_offset(1);
				}
				// The top of the stack names the alternative, and it is consumed here so that the
				// child sees only the indices below it.
				int i = index.Peek();
				index.Pop();
				// The item index byte comes next. Only the selected item follows it, so the
				// other items add nothing to the offset.
				builder.const_offset(1);
				// If this union was the last level of the path, the offset now points at the start
				// of the selected value.
				if (index.Count != 0)
				{
					return items[i]._offset_walker(builder, index);
				}
			}
			return true;
		}
	}
}

namespace Tormeno.UDDB 
{
	/// <summary>
	/// Describes a signed fixed-point number stored in size bytes, of which mantissa bytes are the
	/// fraction. It also holds the value limits, the default and the number of printed decimals,
	/// and it serializes FixedPointInstance values in binary and text form.
	/// </summary>
	public class FixedPointType: SimpleType
	{
		/// <summary>
		/// The number of decimal places used when the value is printed as text.
		/// </summary>
		int precision;		// число знаков после точки, при печати
		/// <summary>
		/// The number of bytes given to the fractional part. The remaining size - mantissa bytes
		/// are the integer part, including the sign bit.
		/// </summary>
		int mantissa;

        double max;
        double min;
        double def;

		/// <summary>
		/// The default is a 4-byte type with 2 fraction bytes, 4 printed decimals and the limits
		/// [-32768, 32767.9999]. clone starts from this and then overwrites every field through
		/// copyFrom.
		/// </summary>
		public FixedPointType(): this("fp22", 4, 2, 4, 32767.9999, -32768, 0, null)
		{}
		
		public FixedPointType(string name, int size_byte, int maintissa_byte, int dot_position, double max, double min, double def = 0, string unit = null)
		{
			this.Name = name;
			this.size = size_byte;
			this.precision = dot_position;
			this.mantissa = maintissa_byte;
            this.max = max;
            this.min = min;
            this.def = def;
            this.Unit = unit;

            // The attribute is "S" followed by the size in bits, for example "S32" when size_byte
            // is 4.
            CG.serialize_attr = "S" + (size * 8).ToString();
		}
		
		public override bool Equals(Type t)
		{
            FixedPointType ft = t as FixedPointType;
            if (ft == null)
            {
                return false;
            }
            // Two fixed-point types are equal only if limits, default, precision and mantissa all
            // match and the base comparison also agrees.
            return (this.max == ft.max) && (this.min == ft.min) && (this.def == ft.def) && (this.precision == ft.precision) && (this.mantissa == ft.mantissa) && base.Equals(t);
		}
		
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

        public override Instance instantiate()
        {
            return new FixedPointInstance(this);
        }

        public override MetaType MetaType
        {
            get
            {
                return MetaType.FixedPoint;
            }
        }

        /// <summary>
        /// Applies the optional parameters of a type definition. Each parse failure is reported
        /// through error, and processing continues, so init always returns true and leaves later
        /// checks to validate.
        /// </summary>
        public override bool init(Typedef st, TypeManager tm)
        {
            base.init(st, tm);

            // This is set again after base.init, so the attribute follows the bit size the
            // definition produced.
            CG.serialize_attr = "S" + Bitsize.ToString();

            if (st.max != null)
            {
                if (!Ouroboros.safe_double_parse(st.max, out this.max))
                {
                    error(this, st.src_line, "Параметр 'max' должен быть числом.");
                }
            }

            if (st.min != null)
            {
                if (!Ouroboros.safe_double_parse(st.min, out this.min))
                {
                    error(this, st.src_line, "Параметр 'min' должен быть числом.");
                }
            }

            if (st.def != null)
            {
                if (!Ouroboros.safe_double_parse(st.def, out this.def))
                {
                    error(this, st.src_line, "Параметр 'default' должен быть числом.");
                }
            }

            if (st.precision != null)
            {
                // An unparsable precision, or one outside [0, 15], is reported and replaced with
                // 6.
                if (!int.TryParse(st.precision, out precision))
                {
                    error(this, st.src_line, "Параметр 'precision' должен быть числом.");
                    precision = 6;
                }
                else
                {
                    if (precision < 0 || precision > 15)
                    {
                        error(this, st.src_line, "Параметр 'precision' должен быть числом в пределах [0, 15].");
                        precision = 6;
                    }
                }
            }

            // A length parameter is reported as an error for this type, and it is not used.
            if (st.string_length != null)
            {
                error(this, st.src_line, "Параметр 'length' для типа 'fixed point' не имеет смысла.");
            }

            descAndTitleInheritance(null, null);

            return true;
        }

        /// <summary>
        /// Counts problems instead of stopping at the first one. The return value is this count
        /// plus the base class's count, and 0 means valid.
        /// </summary>
        public override int validate()
        {
            int err = 0;

            if (this.Name == null || this.Name == string.Empty)
            {
                error(this, "Безымянный тип с фиксированной точкой.");
                err++;
            }

            // The size is limited to 1..8 bytes, which matches the 64-bit long shifts used in
            // MaxValue and MinValue.
            if (this.size < 1 || this.size > 8)
            {
                error(this, "Некорректный размер типа [" + this.size.ToString() + "].");
                err++;
            }

            if (this.mantissa < 0 || this.mantissa > this.size)
            {
                error(this, "Некорректнаый размер мантиссы.");
                err++;
            }

            if (this.precision < 1)
            {
                error(this, "Некорректная точность.");
                err++;
            }

            // The declared limits must fit in the range the bit layout can represent, as computed
            // by MaxValue and MinValue.
            if (this.max > this.MaxValue)
            {
                error(this, "Максимальный предел больше максимально возможного значения типа.");
                err++;
            }

            if (this.min < this.MinValue)
            {
                error(this, "Минимальный предел меньше минимально возможного значения типа.");
                err++;
            }

            if (this.def < this.min)
            {
                error(this, "Значение по умолчанию меньше минимального предела.");
                err++;
            }

            if (this.def > this.max)
            {
                error(this, "Значение по умолчанию больше максимального предела.");
                err++;
            }

            // A range with max equal to min is also rejected, so [5, 5] counts as an error.
            if (this.max <= this.min)
            {
                error(this, "Максимальный предел меньше либо равен минимальному пределу.");
                err++;
            }

            return base.validate() + err;
        }

        public override Type clone(Interface new_parent)
        {
            // The new type starts from the default constructor values, and copyFrom then replaces
            // every field that this class holds.
            FixedPointType ft = new FixedPointType();
            ft.Parent = new_parent;
            ft.copyFrom(this);
            return ft;
        }
        
        public override void copyFrom(Type base_type)
        {
            // The direct cast throws InvalidCastException if base_type is not a FixedPointType.
            FixedPointType ft = (FixedPointType)(base_type);
            
            base.copyFrom(ft);
            this.size = ft.size;
            this.precision = ft.precision;
            this.mantissa = ft.mantissa;
            this.max = ft.max;
            this.min = ft.min;
            this.def = ft.def;
        }
        
		public override bool deserialize(Instance inst, BinaryStream st)
		{
			// Returns false without reading anything when the stream's Length is below the type's
			// byte size.
			if (st.Length < this.Bytesize)
			{
				return false;
			}
			// The instance's Real setter does not saturate, so a decoded value is stored as read.
			inst.Real = st.pop_fixedpoint(size, mantissa);
			return true;
		}

        /// <summary>
        /// Accepts only one integer or real token. Assigning it to inst.String parses and saturates
        /// it, or resets to the default on failure, and true is returned in either case.
        /// </summary>
        public override bool deserialize(Instance inst, StringStream st)
        {
            string str;
            StringStream.Token tok = st.pop_token(out str);
            if (tok == StringStream.Token.IntegerDigit || tok == StringStream.Token.RealDigit)
            {
                inst.String = str;
                return true;
            }
            return false;
        }
        public override bool serialize(BinaryStream st, Instance inst)
        {
            st.push_fixedpoint(inst.Real, size, mantissa);
            return true;
        }
        
        public override bool serialize(StringStream st, Instance inst)
        {
			// Prints the value with precision decimal places.
			st.push(inst.Real, precision);
			return true;
        }

        // Отсекает значение по max и min
        public void saturate(ref double value)
        {
            if (value < min) value = min;
            if (value > max) value = max;
        }
        
        // некоторые алгоритмы используют эти значения.
        
        public double MaxValue
        {
            // The largest value that size and mantissa can hold. For size 4 and mantissa 2 this is
            // (1 << 15) - 1 + (1 - 1/65536) = 32767.99998...
            get
            {
                // (1 << (этим больше знаковый бит)) - 1 + (1 - 1/(1 << (сколько бит после запятой)));
                return (1L << ((this.size - this.mantissa) * 8 - 1)) - 1L + (1.0 - 1.0 / (1L << (this.mantissa * 8)));
            }
        }
        
        public double MinValue
        {
            get
            {           // (1 << (этим больше знаковый бит))  +   (1 - 1/(1 << (сколько бит после запятой)));
                // The matching lower bound. For size 4 and mantissa 2 this is -(32768 + (1 -
                // 1/65536)) = -32768.99998...
                return -((1L << ((this.size - this.mantissa) * 8 - 1)) + (1.0 - 1.0 / (1L << (this.mantissa * 8))));
            }
        }

        public int Precision 
        {
            get
            {
                return this.precision;
            }
            set
            {
                this.precision = value;
            }
        }

        public int Mantissa
        {
            get
            {
                return this.mantissa;
            }
        }

		/// <summary>
		/// load reads the fields back in the same order: max, min, def, precision, mantissa. Both
		/// methods have to be changed together.
		/// </summary>
		public override void save(XWriteStream st)
		{
			st.open(5/*fixedpointtype */);
			
			base.save(st);
			
			StreamStuff.push(st.Node.Data, max);
			StreamStuff.push(st.Node.Data, min);
			StreamStuff.push(st.Node.Data, def);
			StreamStuff.push(st.Node.Data, precision);
			StreamStuff.push(st.Node.Data, mantissa);
			
			st.close();
		}

		public override void load(XReadStream st)
		{
			base.load(st);
			
			max = StreamStuff.pop_double(st.Node.Data);
			min = StreamStuff.pop_double(st.Node.Data);
			def = StreamStuff.pop_double(st.Node.Data);
			precision = StreamStuff.pop_int(st.Node.Data);
			mantissa = StreamStuff.pop_int(st.Node.Data);
		}

		public override string ToString()
		{
			// Shows integer and fraction bits. For example, size 4 and mantissa 2 give "fp22 -
			// fixed point 16.16 bit ID:...".
			return Name + " - fixed point " + ((size - mantissa) * 8).ToString() +
					 "." + (mantissa*8).ToString() + " bit ID:" + ID;
		}

        public double Max 
        { 
            get { return max; } 
            set { max = value; } 
        }
        public double Min 
        { 
            get { return min; } 
            set { min = value; } 
        }
        public double Default 
        { 
            get { return def; } 
            set { def = value; } 
        }
	}
	
	
	
	/// <summary>
	/// Holds one fixed-point value as a double. The type supplies the default, the saturation, the
	/// formatting and the serialization.
	/// </summary>
	public class FixedPointInstance: Instance
	{
		FixedPointType type;
		double value;
		
		public FixedPointInstance(FixedPointType t): base(t)
		{
			type = t; 
			// A new instance starts at its type's Default.
			resetToDefault();
		}
		
		public override Type Type { get { return type; } }
		public override double Real { get { return value; } set { this.value = value; } }
		/// <summary>
		/// The getter truncates toward zero, so 2.7 reads as 2 and -2.7 as -2. The setter clamps to
		/// the type's limits, while the Real setter above stores the value unchanged.
		/// </summary>
		public override long Integer { get { return (long)value; } set { this.value = value; type.saturate(ref this.value); } }
		public override string String
		{
			get
			{
                return Libs.StringStream.formatDouble(value, type.Precision);
			}
			// Text that cannot be parsed resets the value to the type's default instead of leaving
			// the previous value.
			set
			{
				if (!this.tryParse(value))
					this.resetToDefault();
			}
		}
		
		public override bool tryParse(string val)
		{
			// Parses straight into the value field and then clamps it to [min, max].
			if (Ouroboros.safe_double_parse(val, out value))
			{
				type.saturate(ref value);
				return true;
			}
			return false;
		}
		
		public override void resetToDefault()
		{
			value = type.Default;
		}
		
		public override Instance this[int inx] { get { return null; } }
		public override Instance this[string item_name] { get { return null; } }
		public override int ItemCount { get { return 0; } set { throw new Exception("The method or operation is not implemented."); } }
		
		public override bool deserialize(StringStream st) 
		{
			return type.deserialize(this, st);
		}
		
		public override bool deserialize(BinaryStream st)
		{
			return type.deserialize(this, st);
		}
		
		public override bool serialize(StringStream st)
		{
			return type.serialize(st, this);
		}
		
		public override bool serialize(BinaryStream st)
		{
			return type.serialize(st, this);
		}
		
		public override bool _offset_walker(iOffsetExtractor builder, Stack<int> index)
		{
            // A fixed-point value is a leaf of constant size, so the whole byte size is reported
            // and the index stack is ignored.
            builder.const_offset(type.Bytesize);
			return true;
		}
	}
}

namespace Tormeno.UDDB 
{
	//
	//  ИНТЕРФЕЙСЫ ПАРСЕРОВ
	//
	
	// базовый класс для всех классов, описывающих образцы нод. 
	internal abstract class IfcNode // это всего лишь интерпретация IFC файла
	{
		/// <summary>
		/// The result of feeding one token: Ok means more tokens are expected, Complete means the
		/// statement ended and was saved, and Error means it was rejected after reporting.
		/// </summary>
		public enum PushResult {Ok, Complete, Error}
		public struct Attribute
		{
			public string text;
			public int line;
			
			/// <summary>
			/// Wraps the text as inline.__BLOB__(text). For example, "abc" becomes
			/// "inline.__BLOB__(abc)". The 32 extra characters of capacity cover the 17 added ones.
			/// </summary>
			public static Attribute makeBlobAttr(string t, int line_number)
			{
				StringBuilder sb = new StringBuilder(t.Length + 32);
				sb.Append("inline.");
				sb.Append("__BLOB__");		// я понимаю, что это костыль. Я не придумал ничего лучше
				sb.Append('(');
				sb.Append(t);
				sb.Append(')');
				return new Attribute(sb.ToString(), line_number);
			}
			
			public Attribute(string t, int line_number)
			{
				text = t;
				line = line_number;
			}
		}
		
		private IfcReader host;	// тот, кто выполняет весь парсинг
		private IfcNode parent;
		private string name;
		private AccessLevel.eLevel ar;
		/// <summary>
		/// The line of the statement's first pushed token, written out as src_line by save.
		/// </summary>
		protected int source_line_number;
		/// <summary>
		/// Created only when the first attribute is pushed. save_attr writes the list and then
		/// clears it.
		/// </summary>
		private List<Attribute> attr_list;
		private List<IfcNode> childs;

		public abstract bool tryProcess(IfcToken tok);
		public abstract PushResult push(IfcToken tok);
		public abstract void items_begin();
		public abstract void items_end();
		public abstract void close();
		
		/// <summary>
		/// A new node has no parent or children and gets the Guest access level. The node becomes
		/// part of a tree only through addChild.
		/// </summary>
		public IfcNode(IfcReader host, string name)
		{
			this.host = host;
			this.parent = null;
			this.name = name;
			this.ar = AccessLevel.eLevel.Guest;
			this.attr_list = null;
			this.childs = new List<IfcNode>();
			this.source_line_number = 0;
		}

		// нет смысла делать деструктор (у класса есть default destructor, который вызывает деструкторы компонентов.
		// этого вполне достаточно)
		public void kill()
		{
			// Detaches this node and its whole subtree and drops the host reference, so Host
			// cannot be used on the node afterwards.
			Parent = null;
			foreach(IfcNode n in this.childs)
			{
				n.kill();
			}
			childs.Clear();
			if (attr_list != null)
			{
				attr_list.Clear();
			}
			host = null;
		}
		
		// формирует уникальное имя утверждения
		public virtual string getPath()
		{
			// Joins the names from the root down with dots. For example, a node "size" under
			// "motor" under root "cfg" gives "cfg.motor.size".
			if (this.parent == null)
			{
				return this.Name;
			}
			return this.parent.getPath() + "." + this.Name;
		}
		
		public void addChild(IfcNode n)
		{
			// A node can be in only one tree. Adding a node that already has a parent throws and
			// leaves both trees unchanged.
			if (n.Parent != null)
			{
				throw new Exception("Повторное использование шаблона - " + n.Name);
			}
			n.Parent = this;
			childs.Add(n);
		}
		
		public IfcNode this[int inx]
		{
			get
			{
				return childs[inx];
			}
		}
		
		public int getChildCount()
		{
			return childs.Count;
		}
		
		public IfcNode Parent 
		{ 
			get 
			{
				return parent;
			} 
			set
			{
				parent = value;
			}
		}
		
		public IfcReader Host { get { return host; } }
		
		public string Name { get { return name; } set { name = value; } }
		
        public AccessLevel.eLevel AR { get { return ar; } set { ar = value; } }
        public void setAR(AccessLevel.eLevel v) { ar = v; }        


		public void pushAttr(Attribute at)
		{
			if (attr_list == null)
			{
				attr_list = new List<Attribute>();
			}
			attr_list.Add(at);
		}
		
		/// <summary>
		/// Writes the collected attributes as an attrs node with one item per attribute, after the
		/// node's own entry. It then clears them, so the next statement starts with no attributes.
		/// </summary>
		protected void save_attr()
		{
			// если обработчику интересны аттрибуты - это его проблемы...
			if (attr_list == null)
			{
				return;
			}
			if (attr_list.Count == 0)
			{
				return;
			}
			// а тут я записываю аттрибуты в буфер
			WriteStream node = Host.getStream();
			node.write_open_node("attrs");
			foreach(Attribute at in attr_list)
			{
				node.write_open_node("item");
				node.write_attr("value", at.text);
				node.write_attr("src_line", at.line.ToString());
				node.write_close_node();
			}
			node.write_close_node();
			attr_list.Clear();
		}
	}

	// класс обработки одиночного параметра
	internal class IfcParam: IfcNode
	{
		/// <summary>
		/// Reset is 0, so a fresh instance also starts in Reset before any tryProcess call.
		/// </summary>
		enum State {Reset = 0,	// начальное состояние, игнорирует всё кроме любого токена (при этом токен считается первым параметром)
				   Equ,			// после имени параметра: ждём '='
				   Value,		// после равно: ждём значение параметра
				   LF			// после цифры: ждём символ конца строки 
				   };
		
		State state;
		string value;
		bool accept_string;
		
		public IfcParam(IfcReader host, string name): base(host, name)
		{
			value = string.Empty;
			accept_string = false;
		}
		
		public IfcParam(IfcReader host, string name, bool acceptString): base(host, name)
		{
			value = string.Empty;
			this.accept_string = acceptString;
		}
		

		/// <summary>
		/// Reads a numeric parameter line. For "size = 4" followed by a line end, the pushed tokens
		/// '=', '4' and the line end move the state Reset to Value to LF, and the last one saves
		/// and returns Complete.
		/// </summary>
		public override PushResult push(IfcToken tok)
		{
			switch(state)
			{
				case State.Reset:
					// мы вначали ПРИСВОИЛИ ЭТОТ КЛАСС дочернему объекту, потому для первого слова не нужны
					// доп. проверки. мы просто запоминаем имя параметра. 
					// ВСЕ ОСТАЛЬНЫЕ ПАРАМЕТРЫ НУЖНО ВАЛИДИРОВАТЬ!
					source_line_number = tok.Line;
					// continue to next case...
					goto case State.Equ;
				case State.Equ:
					if (!tok.check(IfcTokens.Equ))
					{
						Host.error(getPath(), "Хочу символ '=', а вижу " + tok.ToString(), tok.Line);
						return PushResult.Error;
					}
					state = State.Value;
					break;
				case State.Value:
					if (!tok.check(IfcTokens.Digit))
					{
						// With accept_string set, a string or bare token is also allowed where a
						// digit is expected.
						if (accept_string)
						{
							if (!(tok.check(IfcTokens.String) || tok.check(IfcTokens.Token)))
							{
								Host.error(getPath(), "Хочу цифру или строковую константу, а вижу " + tok.ToString(), tok.Line);
								return PushResult.Error;
							}
						}
						else
						{
							Host.error(getPath(), "Хочу цифру, а вижу " + tok.ToString(), tok.Line);
							return PushResult.Error;
						}
					}
					value = tok.Text;
					state = State.LF;
					break;
				case State.LF:
					if (tok.isLineEnd())
					{
						save();
						return PushResult.Complete;
					}
					else
					{
						Host.error(getPath(), "Хочу символ конца строки, а вижу " + tok.ToString(), tok.Line);
						return PushResult.Error;
					}
			}
			return PushResult.Ok;
		}
		
		/// <summary>
		/// Claims the statement only when the token text equals the parameter name, and restarts
		/// the state machine for it.
		/// </summary>
		public override bool tryProcess(IfcToken tok)
		{
			if (tok.Text != Name)
			{
				return false;
			}
			state = State.Reset;
			return true;
		}
		
		public override void items_begin()
		{
			// do nothing
		}
		
		public override void items_end()
		{
			// do nothing
		}
		
		public override void close()
		{
			// do nothing
		}
		
		/// <summary>
		/// Writes &lt;Name value=... src_line=.../&gt;, followed by any pending attributes.
		/// </summary>
		private void save()
		{
			WriteStream node = Host.getStream();
			//открываю новый тэг в буфере
			node.write_open_node(Name);
			node.write_attr("value", value);
			node.write_attr("src_line", source_line_number.ToString());
			node.write_close_node();
			save_attr();
		}
	}
	
	// класс обработки карты обработчика тока
	internal class IfcCommand: IfcNode
	{
		enum State {Reset = 0,	// начальное состояние, игнорирует всё кроме любого токена (при этом токен считается первым параметром)
			Args	// всё подряд до конца строки
		};
		
		State state;
		string value;
		List<string> args;
		
		public IfcCommand(IfcReader host, string name): base(host, name)
		{
			value = string.Empty;
			args = new List<string>();
		}

		/// <summary>
		/// Collects every token up to the line end as an argument, except commas. For example, "a,
		/// b c" followed by a line end gives the arguments a, b and c.
		/// </summary>
		public override PushResult push(IfcToken tok)
		{
			switch(state)
			{
				case State.Reset:
					// The token that starts the command is also handled by Args, so it becomes the
					// first argument unless it is a comma or a line end.
					source_line_number = tok.Line;
					args.Clear();
					state = State.Args;
					goto case State.Args;
				case State.Args:
					if (tok.isLineEnd())
					{
						save();
						return PushResult.Complete;
					}
					if (!tok.check(IfcTokens.Comma))
					{
						args.Add(tok.Text);
					}
					break;
			}
			return PushResult.Ok;
		}
		
		public override bool tryProcess(IfcToken tok)
		{
			if (tok.Text != Name)
			{
				return false;
			}
			state = State.Reset;
			return true;
		}
		
		public override void items_begin()
		{
			
		}
		
		public override void items_end()
		{
			
		}
		
		public override void close()
		{
			
		}

		/// <summary>
		/// Writes &lt;Name src_line=...&gt;&lt;args&gt;&lt;item
		/// value=.../&gt;...&lt;/args&gt;&lt;/Name&gt;, followed by any pending attributes.
		/// </summary>
		private void save()
		{
			WriteStream node = Host.getStream();
			//открываю новый тэг в буфере
			node.write_open_node(Name);
			node.write_attr("src_line", source_line_number.ToString());
			node.write_open_node("args");
			foreach(string t in args)
			{
				node.write_open_node("item");
				node.write_attr("value", t);
				node.write_close_node();
			}
			node.write_close_node();
			node.write_close_node();
			save_attr();
		}
	}

	// класс обработки константы
	internal class IfcConst: IfcNode
	{
		enum State {Reset = 0,	// начальное состояние, игнорирует всё кроме любого токена (при этом токен считается первым параметром)
			Member,
			ArrayIndex,
			ArrayEnd,
			Equ,			// после имени параметра: ждём '='
			Value			// после равно: ждём значение параметра
		};
		
		State state;
		string value;
		
		public IfcConst(IfcReader host): base(host, null)
		{
			value = string.Empty;
		}
		

		/// <summary>
		/// Reads name[.member][index]... = value. The name grows as members and indices are read.
		/// For "a.b = 1": '.' goes to Member, "b" makes Name "a.b", '=' goes to Value, and '1' with
		/// a line end saves.
		/// </summary>
		public override PushResult push(IfcToken tok)
		{
			switch(state)
			{
				case State.Reset:
					source_line_number = tok.Line;
					this.value = string.Empty;
					// мы вначали ПРИСВОИЛИ ЭТОТ КЛАСС дочернему объекту, потому для первого слова не нужны
					// доп. проверки. мы просто запоминаем имя параметра. 
					// ВСЕ ОСТАЛЬНЫЕ ПАРАМЕТРЫ НУЖНО ВАЛИДИРОВАТЬ!
					if (Name[0] == '[')
					{
						Name = "i"; // для задания массива.
						// т.е. дальше будут Name = "i.0", Name = "i.1" Name = "i.2" которые преобразутся в "[0]", "[1]", "[2]"
						goto case State.ArrayIndex;
					}
					else
					{
						// continue to next case...
						goto case State.Equ;
					}
				case State.Equ:
					if (tok.check(IfcTokens.Dot))
					{
						state = State.Member;
						break;
					}
					if (tok.check(IfcTokens.UpSqrBracket))
					{
						state = State.ArrayIndex;
						break;
					}
					if (!tok.check(IfcTokens.Equ))
					{
						Host.error(getPath(), "Хочу символ '=', а вижу " + tok.ToString(), tok.Line);
						return PushResult.Error;
					}
					state = State.Value;
					break;
				case State.Member:
					if (!tok.check(IfcTokens.Token))
					{
						Host.error(getPath(), "Хочу название члена, а вижу " + tok.ToString(), tok.Line);
						return PushResult.Error;
					}
					Name = Name + "." + tok.Text;
					state = State.Equ;
					break;
				case State.ArrayIndex:
					if (!tok.check(IfcTokens.Digit))
					{
						Host.error(getPath(), "Хочу индекс элемента, а вижу " + tok.ToString(), tok.Line);
						return PushResult.Error;
					}
					// The first index is appended directly and later ones with a dot. For example,
					// "[2][3] = 5" produces the name "i2.3".
					if (Name.Length == 1) // standart (reset) value
					{
						Name = Name + tok.Text; // футер наверняка воспринимает Name как массив и возведёт обратно в [...]
					}
					else
					{
						Name = Name + "." + tok.Text; // не втупую только для многомерных массивов
					}
					state = State.ArrayEnd;
					break;
				case State.ArrayEnd:
					if (!tok.check(IfcTokens.DownSqrBracket))
					{
						Host.error(getPath(), "Хочу символ ']' а вижу " + tok.ToString(), tok.Line);
						return PushResult.Error;
					}
					state = State.Equ;
					break;
				case State.Value:
					if (tok.isLineEnd())
					{
						// A constant with nothing between '=' and the line end is rejected.
						if (string.IsNullOrEmpty(value))
						{
							Host.error(getPath(), "Хочу значение константы, а вижу " + tok.ToString(), tok.Line);
							return PushResult.Error;
						}
						save();
						return PushResult.Complete;
					}
					else
					{
						// Tokens are concatenated without separators, so every token up to the
						// line end becomes part of one value string.
						this.value = this.value + tok.Text; // конкатенация! А иначе как же сложить хексы.
					}
					break;
			}
			return PushResult.Ok;
		}
		
		/// <summary>
		/// Accepts any token and uses it as the constant's name, so this node never refuses a
		/// statement.
		/// </summary>
		public override bool tryProcess(IfcToken tok)
		{
			Name = tok.Text;
			state = State.Reset;
			return true;
		}
		
		public override void items_begin()
		{
			// do nothing
		}
		
		public override void items_end()
		{
			// do nothing
		}
		
		public override void close()
		{
			// do nothing
		}
		
		private void save()
		{
			WriteStream node = Host.getStream();
			//открываю новый тэг в буфере
			node.write_open_node(Name);
			node.write_attr("value", value);
			node.write_attr("src_line", source_line_number.ToString());
			node.write_close_node();
			save_attr();
		}
	}
	
	// класс обработки НЕ МУЛЬТИЯЗЫЧНОЙ строкового параметра в формате общих настроек
	internal class IfcStringParam: IfcNode
	{
		/// <summary>
		/// The order within a statement is name, then optionally .lang when localized, then '=',
		/// then the string, then the line end.
		/// </summary>
		enum State {Reset = 0,	// начальное состояние, игнорирует всё кроме любого токена (при этом токен считается первым параметром)
			Dot,			// после имени - ждём Lang(на всякий), или равно
			Lang,			// писали язык: ждём равно
			Equ,			// после имени параметра: ждём '='
			      // после '=': ждём значение параметра
				  String,
				  LF			// после строки: ждём переход на новую строку
		};
		
		State state;
		string value;
		string lang;
		/// <summary>
		/// loc allows the optional .lang suffix, and the language is written as an attribute. raw
		/// takes the rest of the line as the value. variant accepts any name in tryProcess.
		/// </summary>
		bool loc;
		bool raw;
		bool variant;
		
		/// <summary>
		/// This variant form takes any name, is localized, and takes the raw rest of the line as
		/// its value.
		/// </summary>
		public IfcStringParam(IfcReader host): this(host, string.Empty, true)
		{
		    raw = true;
		    variant = true;
		}
		
		public IfcStringParam(IfcReader host, string name, bool localized, bool raw_data): this(host, name, localized)
		{
		    raw = raw_data;
		    variant = false;
		}
		
		public IfcStringParam(IfcReader host, string name, bool localized): base(host, name)
		{
			value = string.Empty;
			lang = string.Empty;
			loc = localized;
			raw = false;
			variant = false;
		}
		

		public override PushResult push(IfcToken tok)
		{
			switch(state)
			{
				case State.Reset:
					// мы вначали ПРИСВОИЛИ ЭТОТ КЛАСС дочернему объекту, потому для первого слова не нужны
					// доп. проверки. мы просто запоминаем имя параметра. 
					// ВСЕ ОСТАЛЬНЫЕ ПАРАМЕТРЫ НУЖНО ВАЛИДИРОВАТЬ!
					source_line_number = tok.Line;
					if (loc)
					{
						// continue to next case...
						goto case State.Dot;
					}
					else
					{
						// continue to next case...
						goto case State.Equ;
					}
				case State.Dot:
					if (tok.check(IfcTokens.Dot))
					{
						state = State.Lang;
						break;
					}
					if (tok.check(IfcTokens.Equ))
					{
						state = State.String;
						break;
					}
					// In the localized form only '.' or '=' may follow the name.
					Host.error(getPath(), "Хочу '.' или '=', а вижу " + tok.ToString(), tok.Line);
					return PushResult.Error;
				case State.Lang:
					if (!tok.check(IfcTokens.Token))
					{
						Host.error(getPath(), "Хочу название языка, а вижу " + tok.ToString(), tok.Line);
						return PushResult.Error;
					}
					lang = tok.Text;
					state = State.Equ;
					break;
					
				case State.Equ:
					if (!tok.check(IfcTokens.Equ))
					{
						// For a non-localized parameter, a '.' gets an extra message that
						// localized strings are not supported, in addition to the usual '=' error.
						if (tok.check(IfcTokens.Dot) && loc == false)
						{
							Host.error(getPath(), "Параметр '" + Name + "' не поддерживает локализованые строки.", tok.Line); 
						}
						Host.error(getPath(), "Хочу символ '=', а вижу " + tok.ToString(), tok.Line);
						return PushResult.Error;
					}
					state = State.String;
					break;
				case State.String: // если raw = 1
					
					if (raw)
					{
					    // Raw mode pulls tokens straight from the parser instead of waiting for
					    // push calls. It joins their texts until NewLine or EndOfFile, and the
					    // token that stopped the loop is then checked in LF.
					    StringBuilder sb = new StringBuilder();
						while (!tok.check(IfcTokens.NewLine) && !tok.check(IfcTokens.EndOfFile))
						{
						    sb.Append(tok.Text);
						    tok = Host.getParser().getNextToken();
						}
						value = sb.ToString();
						state = State.LF;
						goto case State.LF;
					}
				    if (!tok.check(IfcTokens.String) && !tok.check(IfcTokens.Token))
				    {
				        Host.error(getPath(), "Хочу строковую константу, а вижу " + tok.ToString(), tok.Line);
				        return PushResult.Error;
				    }
				    value = tok.Text;
				    state = State.LF;
					break;
				case State.LF:
					if (tok.isLineEnd())
					{
						save();
						return PushResult.Complete;
					}
					else
					{
						Host.error(getPath(), "Хочу символ конца строки, а вижу " + tok.ToString(), tok.Line);
						return PushResult.Error;
					}
			}
			
			return PushResult.Ok;
		}
		
		public override bool tryProcess(IfcToken tok)
		{
			// In variant mode any token becomes the name, and the value and language from the
			// previous statement are cleared.
			if (variant)
			{
				Name = tok.Text;
				value = string.Empty;
				lang = string.Empty;
				state = State.Reset;
				return true;
			}
			
			if (tok.Text != Name)
			{
				return false;
			}
			lang = string.Empty;
			state = State.Reset;
			return true;
		}
		
		public override void items_begin()
		{
			// do nothing
		}
		
		public override void items_end()
		{
			// do nothing
		}
		
		public override void close()
		{
			// do nothing
		}
		
		private void save()
		{
			WriteStream node = Host.getStream();

			node.write_open_node(Name);

			if (loc)
			{
				// A localized string without a language suffix is stored with lang "all". For
				// example, "title.en = Hi" is stored with lang en and "title = Hi" with lang all.
				if (lang == string.Empty)
				{
					lang = "all";
				}
				node.write_attr("lang", lang);
			}
			
			node.write_attr("value", value);
			node.write_attr("src_line", source_line_number.ToString());
			node.write_close_node();
			
			save_attr();
		}
	}

}
