/*
 * Describes a string type with a length limit, where 0 means unsized, and a default text, and
 * creates StringInstance values for it. init and validate check a parsed definition, and the
 * serialize and deserialize pairs carry the encoding those instances use. In binary form a sized
 * string takes exactly Length characters with no prefix, while an unsized one is preceded by a
 * single length byte. save and load persist the default text and the length in the same order.
 */
using System;
using Tormeno.UDDB.Libs;

namespace Tormeno.UDDB
{
    public class StringType : SimpleType
    {
        private int length;
        private string def;

        public StringType() :
            this("string", 0)
        {

        }

        public StringType(string name, int length)
        {
            Name = name;
            // Set through the property so that size follows the length.
            Length = length;
        }

        public override bool Equals(Type t)
        {
            StringType a = t as StringType;
            if (a == null)
            {
                return false;
            }

            // Two string types are equal only when their default text and length match and the
            // base comparison also holds.
            if (def != a.def || length != a.length)
            {
                return false;
            }


            return base.Equals(t);
        }

        public override int  GetHashCode()
        {
 	        return base.GetHashCode();
        }


        public override Instance instantiate()
        {
            return new StringInstance(this);
        }

        public override MetaType MetaType
        {
            get { return MetaType.String; }
        }

        public override bool init(Typedef st, TypeManager tm)
        {
            base.init(st, tm);
            def = st.def;
            if(st.string_length != null) {
                // A non-numeric length is reported and leaves length at 0, the value TryParse
                // gives on failure. An out-of-range length is reported but kept. In both cases
                // size follows length, and init still returns true.
                if(!int.TryParse(st.string_length, out length)) {
                    Type.error(this, st.src_line, "Параметр 'length' должен быть числом.");
                } else if( length < 0 || length > 255) {
                    Type.error(this, st.src_line, "Значение параметра 'length' должно быть в диапазане [0, 255].");
                }
                size = length;
            }

            if (st.max != null)
            {
                Type.error(this, st.src_line, "Параметр 'max' для типа 'string' не имеет смысла.");
            }

            if (st.min != null)
            {
                Type.error(this, st.src_line, "Параметр 'min' для типа 'string' не имеет смысла.");
            }

            descAndTitleInheritance(null, null);
            return true;
        }

        public override int validate()
        {
            int errors = 0;
            if (Name == null || Name == string.Empty)
            {
                Type.error(this, "Безымянный строковый тип.");
                ++errors;
            }

            if (Length < 0 || Length > 255)
            {
                Type.error(this, "Длинна строки должна быть в диапазане [0, 255].");
                ++errors;
            }
            return base.validate() + errors;
        }


        #region clone
        public override Type clone(Interface new_parent)
        {
            StringType t = new StringType();
            t.Parent = new_parent;
            t.copyFrom(this);
            return t;
        }

        public override void copyFrom(Type base_type)
        {
            StringType b = (StringType)base_type;
            base.copyFrom(b);
            length = b.length;
            def = b.def;
        }
        #endregion

        public override bool deserialize(Instance inst, BinaryStream st)
        {
            // Sized strings read exactly length characters. Unsized ones first read their one-byte
            // prefix, so they are at most 255 long.
            int len = length == 0 ? st.pop_byte() : length;
            if (st.Length < len)
            {
                return false;
            }
            inst.String = st.pop_string(len);
            return true;
        }

        public override bool deserialize(Instance inst, StringStream st)
        {
            String tmp;
            // Bare words and numbers are accepted as well as quoted strings, so an unquoted 42
            // reads as the text "42". Brackets, commas or colons make the read fail.
            switch (st.pop_token(out tmp))
            {
                case StringStream.Token.Token:
                case StringStream.Token.String:
                case StringStream.Token.IntegerDigit:
                case StringStream.Token.RealDigit:
                    inst.String = tmp;
                    break;
                default:
                    return false;
            }
            return true;
        }

        public override bool serialize(BinaryStream st, Instance inst)
        {
            int len;
            if (length == 0)
            {
                len = inst.String.Length;
                // The prefix is a single byte, so a 300-character unsized value is written with
                // prefix 255 and push_string gets a len of 255.
                if (len > 255)
                {
                    len = 255;
                }
                st.push_byte((Byte)len);
            }
            else
            {
                len = length;
            }
            st.push_string(inst.String, len);

            return true;
        }


        public override bool serialize(StringStream st, Instance inst)
        {
            // Text output always quotes the value; a quote inside it is doubled, as StringStream
            // reads it back.
            st.push('"');
            st.push(inst.String?.Replace("\"", "\"\""));
            st.push('"');
            return true;
        }

        public override void save(XWriteStream st)
        {
            // Fields are written as the default text and then the length, the order in which load
            // reads them back.
            st.open((byte)MetaType.String);
            base.save(st);
            st.Node.Data.push(def);
            st.Node.Data.push(length);
            st.close();
        }

        public override void load(XReadStream st)
        {
            base.load(st);
            def = st.Node.Data.pop_string();
            length = st.Node.Data.pop_int();
        }

        public override string ToString()
        {
            // Sized types show the length and the ID, as in "code - string[10] ID:5". Unsized ones
            // show only "code - string".
            return  Name + " - string" + (Length == 0 ? string.Empty : "[" + Length + "] ID:" + ID);
        }

        public int Length
        {
            get { return length; }
            set {
                length = value;
                size = length;
            }
        }

        public string Default
        {
            get { return def; }
            set { def = value; }
        }
    }
}
