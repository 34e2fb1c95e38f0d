/*
 * Describes a bounded integer type of 1 to 8 bytes and the instance that holds one of its values.
 * IntegerType keeps signedness, size, limits and default; init reads them from a Typedef, validate
 * checks them against the range the size allows, and save/load write them after the base fields in
 * a fixed order. IntegerInstance stores a single long and clamps every write through the type's
 * saturate, so the value stays within [Min, Max]. It hands all text and binary conversion back to
 * its type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Tormeno.UDDB.Libs;

namespace Tormeno.UDDB
{
    /// <summary>
    /// Интегральный тип. 
    /// </summary>
    public class IntegerType : SimpleType
    {
        /// <summary>
        /// The default type is signed, 4 bytes, covers the full 32-bit range and has default 0.
        /// </summary>
        public IntegerType() : this("s32", 4, true, 2147483647, -2147483648, 0, null) { }
        public IntegerType(string name, int size, bool signed, long max, long min, long def = 0, string unit = null)
        {
            Name = name;
            this.size = size;
            this.signed = signed;
            this.max = max;
            this.min = min;
            this.def = def;
            Unit = unit;

            // Builds the serialization tag from signedness and bit width: signed size 4 gives
            // "S32", unsigned size 2 gives "U16".
            CG.serialize_attr = (signed ? "S" : "U") + (size*8).ToString();
        }

        private bool signed;
        private long max;
        private long min;
        private long def;

        public bool Signed
        {
            get { return signed; }
            set { signed = value; }
        }
        public long Max
        {
            get { return max; }
            set { max = value; }
        }
        public long Min
        {
            get { return min; }
            set { min = value; }
        }
        public long Default
        {
            get { return def; }
            set { def = value; }
        }

        /// <summary>
        /// Equal only to another IntegerType with the same signedness, limits and default, and only
        /// if the base comparison also holds; size is not compared here.
        /// </summary>
        public override bool Equals(Type obj)
        {
            IntegerType obj_itp = obj as IntegerType;
            if(obj_itp == null)
                return false;
            else
                return 
                    signed == obj_itp.signed &&
                    min == obj_itp.min &&    
                    max == obj_itp.max &&    
                    def == obj_itp.def &&                        
                    base.Equals(obj);
        }

        /// <summary>
        /// Hashes only through the base, so integer types that differ only in limits or default
        /// share a hash code.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        //////////////////////////////

        public override Instance instantiate()
        {
            return new IntegerInstance(this);
        }

        public override MetaType MetaType
        {
            get { return MetaType.Integer;  }
        }

        /// <summary>
        /// Runs base.init first, then parses each optional parameter with long.TryParse. A bad
        /// value is reported, but the method still returns true, and the field is left at 0 because
        /// TryParse writes its out argument even on failure.
        /// </summary>
        public override bool init(Typedef st, TypeManager tm)
        {
            base.init(st, tm);
            CG.serialize_attr = (signed ? "S" : "U") + (size*8).ToString();
            if(st.max != null && !long.TryParse(st.max, out max))
                Type.error(this, st.src_line, "Параметр 'max' должен быть целым числом.");
            if(st.min != null && !long.TryParse(st.min, out min))
                Type.error(this, st.src_line, "Параметр 'min' должен быть целым числом.");
            if(st.def != null && !long.TryParse(st.def, out def))
                Type.error(this, st.src_line, "Параметр 'default' должен быть целым числом.");

            if(st.string_length != null)
                Type.error(this, st.src_line, "Параметр 'length' для типа 'integer' не имеет смысла.");

            // With no default title given, the title comes from a parent of the same metatype that
            // has one, and otherwise from the name.
            descAndTitleInheritance(null, null);

            return true;
        }

        /// <summary>
        /// Every check runs even after one fails. The result is the number of failed checks here
        /// plus the count from base.validate.
        /// </summary>
        public override int validate()
        {
            int fxd_errors = 0;

            if(Name == null || Name == string.Empty)
            {
                error(this, "Безымянный целый тип.");
                fxd_errors++;
            }
            
            // Sizes 1 through 8 are accepted.
            if(size < 1 || size > 8)
            {
                error(this, "Некорректный размер типа [" + size.ToString() + "].");
                fxd_errors++;
            }

            // An unsigned 8-byte range cannot be held in a long, so u64 is rejected.
            if(!signed && size == 8)
            {
                error(this, "Тип u64 не поддерживается.");
                fxd_errors++;
            }

            // For a signed size of 1, MaxValue is 127 and MinValue is -128, so a max of 200 or a
            // min of -200 is counted as an error.
            if(max > MaxValue)
            {
                error(this, "Максимальный предел больше максимально возможного значения типа.");
                fxd_errors++;
            }
            
            if(min < MinValue)
            {
                error(this, "Минимальный предел меньше минимально возможного значения типа.");
                fxd_errors++;
            }

            if(def < min)
            {
                error(this, "Значение по умолчанию меньше минимального предела.");
                fxd_errors++;
            }
            if(def > max)
            {
                error(this, "Значение по умолчанию больше максимального предела.");
                fxd_errors++;
            }
            // Equal limits also fail, so a valid range holds at least two values.
            if(max <= min)
            {
                error(this, "Максимальный предел меньше либо равен минимальному пределу.");
                fxd_errors++;
            }

            return base.validate() + fxd_errors;
        }
                
        /// <summary>
        /// Builds an empty type under the new parent, then copies base data and the integer fields
        /// into it.
        /// </summary>
        public override Type clone(Interface new_parent)
        {
            IntegerType obj = new IntegerType { Parent = new_parent };
            obj.copyFrom(this);
            return obj;
        }

        public override void copyFrom(Type base_type)
        {
            // The cast throws if base_type is not an IntegerType.
            IntegerType obj = (IntegerType)base_type;
            base.copyFrom(obj);

            signed = obj.signed;
            max = obj.max;
            min = obj.min;
            def = obj.def;
        }

        //////////////////////////////
        public override bool deserialize(Instance inst, Libs.BinaryStream st)
        {
            // At least Bytesize bytes must remain; otherwise it returns false and leaves the
            // instance unchanged.
            if(st.Length < Bytesize)
                return false;
            // The Integer setter clamps the decoded value to the type's limits.
            inst.Integer = st.pop_integer(size, signed);
            return true;
        }

        /// <summary>
        /// Takes one token. Integer and real tokens are accepted, and any other token returns false
        /// after it has been consumed.
        /// </summary>
        public override bool deserialize(Instance inst, Libs.StringStream st)
        {
            string tok;
            Libs.StringStream.Token tok_type = st.pop_token(out tok);

            if(tok_type == Libs.StringStream.Token.IntegerDigit ||
                tok_type == Libs.StringStream.Token.RealDigit)
            {
                // Integer tokens go through the String setter; real-number tokens go through the
                // Real setter, which truncates them.
                double real;
                // "3.7" is stored as 3 through the Real setter. A real token that fails the
                // invariant parse falls through to the String setter, which resets to the default
                // when long parsing fails.
                if(tok_type == Libs.StringStream.Token.RealDigit &&
                    double.TryParse(tok, NumberStyles.Float, CultureInfo.InvariantCulture, out real))
                    inst.Real = real;
                else
                    inst.String = tok;
                return true;
            }

            return false;
        }

        public override bool serialize(Libs.BinaryStream st, Instance inst)
        {
            // Writes exactly size bytes, encoded according to signedness.
            st.push_integer(inst.Integer, size, signed);
            return true;
        }

        public override bool serialize(Libs.StringStream st, Instance inst)
        {
            st.push(inst.Integer);
            return true;
        }
        /// <summary>
        /// With min -10 and max 10, the value 15 becomes 10 and -20 becomes -10. Max is checked
        /// before min, so if max were below min the result would be min.
        /// </summary>
        public void saturate(ref long value)
        {
            if(value > max)
                value = max;
            if(value < min)
                value = min;
        }
        /// <summary>
        /// Signed size 2 gives (1&lt;&lt;15)-1 = 32767; unsigned size 2 gives (1&lt;&lt;16)-1 =
        /// 65535.
        /// </summary>
        public long MaxValue
        {
            get { return signed ?
                    (((long)1 << (size*8 - 1)) - 1 ) :
                    ((((long)1 << (size*8)) - 1) );
            }
        }
        /// <summary>
        /// Signed size 1 gives -(1&lt;&lt;7) = -128; unsigned is always 0.
        /// </summary>
        public long MinValue
        {
            get { return signed ?
                    (-((long)1 << (size*8 - 1))) :
                    ((long)0 ); 
            }
        }

        /// <summary>
        /// The node opened with tag 4 gets max, min, default and a signed byte (1 or 0), in the
        /// same order load reads them back.
        /// </summary>
        public override void save(XWriteStream st)
        {
            st.open(4);
            base.save(st);
            StreamStuff.push(st.Node.Data, max);
            StreamStuff.push(st.Node.Data, min);
            StreamStuff.push(st.Node.Data, def);
            StreamStuff.push(st.Node.Data, (byte)(signed ? 1:0));
            st.close();
        }
        public override void load(XReadStream st)
        {
            base.load(st);
            max = StreamStuff.pop_long(st.Node.Data);
            min = StreamStuff.pop_long(st.Node.Data);
            def = StreamStuff.pop_long(st.Node.Data);
            signed = StreamStuff.pop_byte(st.Node.Data) != 0;
        }

        /// <summary>
        /// For the default type this yields "s32 - signed integer 32 bit ID:" followed by the
        /// numeric ID.
        /// </summary>
        public override string ToString()
        {
            return Name + (signed ? " - signed" : " - unsigned") +
                   " integer " + (size*8).ToString() + " bit ID:" + ID;
        }
    }

    /// <summary>
    /// Экземпляр интегрального типа.
    /// Может содержать step и другие индивидуальные параметры, в будущем.
    /// </summary>
    public class IntegerInstance : Instance
    {
        /// <summary>
        /// resetToDefault assigns the type's Default directly, without clamping.
        /// </summary>
        public IntegerInstance(IntegerType t) : base(t)
        {
            Name = null;
            type = t;
            resetToDefault();
        }
        public override Type Type
        {
            get { return type; }
        }
        //////////////////////////////
        public override long Integer
        {
            get
            {
                return value;
            }
            // Every write is clamped, so the stored value never leaves [Min, Max].
            set
            {
                this.value = value;
                type.saturate(ref this.value);
            }
        }
        public override double Real
        {
            get
            {
                return value;
            }
            // The cast truncates toward zero, so 2.9 gives 2 and -2.9 gives -2, and the Integer
            // setter then clamps the result.
            set
            {
                Integer = (long)value;
            }
        }
        public override string String
        {
            get
            {
                return value.ToString();
            }
            // Text that does not parse does not keep the old value; it resets the value to the
            // type's default.
            set
            {
                bool check = tryParse(value);
                if(!check)
                    resetToDefault();
            }
        }
        /// <summary>
        /// On success the parsed value is clamped. On failure TryParse has already written 0 into
        /// value, and the String setter then restores the default.
        /// </summary>
        public override bool tryParse(string val)
        {
            bool check = long.TryParse(val, out value);
            if(check)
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
        /// <summary>
        /// A scalar has no items, so both indexers return null and ItemCount reads 0.
        /// </summary>
        public override Instance this[int inx]
        {
            get { return null; }
        }
        public override Instance this[string item_name]
        {
            get { return null; }
        }
        public override int ItemCount
        {
            get
            {
                return 0;
            }
            set
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }
        //////////////////////////////
        public override bool deserialize(Libs.StringStream st)
        {
            return type.deserialize(this, st);
        }
        public override bool deserialize(Libs.BinaryStream st)
        {
            return type.deserialize(this, st);
        }
        public override bool serialize(Libs.StringStream st)
        {
            return type.serialize(st, this);
        }
        public override bool serialize(Libs.BinaryStream st)
        {
            return type.serialize(st, this);
        }
        /// <summary>
        /// An integer always takes up a fixed number of bytes in an offset computation.
        /// </summary>
        public override bool _offset_walker(iOffsetExtractor builder, Stack<int> index)
        {
            builder.const_offset(type.Bytesize);
            return true;
        }
        //////////////////////////////

        private long value;
        private IntegerType type;
    }
}
