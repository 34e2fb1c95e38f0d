/*
 * Holds one text value for a StringType, trims every assignment to the type's length, and has the
 * numeric accessors parse or format that text. Binary and text encoding are handed back to the
 * StringType, which reads or writes the stream and stores what it reads through the String setter.
 * The offset walker reports a fixed width for sized strings and a width that depends on the
 * content for unsized ones.
 */
using System;
using Tormeno.UDDB.Libs;

namespace Tormeno.UDDB
{
    public class StringInstance : Instance
    {
        StringType type;
        string value;

        public StringInstance(StringType t) :
            base(t)
        {
            type = t;
            // Starts from an empty string, so the getters do not return null right after
            // construction.
            resetToDefault();
        }

        public override Type Type
        {
            get { return type; }
        }

        public override string String
        {
            get { return value; }
            set
            {
                // A Length of 0 means unlimited. Otherwise longer text is cut to Length
                // characters, so with Length 4 the text "abcdef" is stored as "abcd".
                if (type.Length == 0)
                {
                    this.value = value;
                }
                else
                {
                    // проверим, чтобы не было переполнения
                    if (type.Length < value.Length)
                    {
                        this.value = value.Substring(0, type.Length);
                    }
                    else
                    {
                        this.value = value;
                    }
                }
            }
        }

        public override long Integer
        {
            get
            {
                long v;
                // Text that is not a whole integer in the current culture reads as 0. This covers
                // the empty default and text such as "12abc".
                if (Int64.TryParse(value, out v))
                {
                    return v;
                }
                else
                {
                    return 0;
                }
            }
            // Integer and Real setters go through String, so the fixed-width
            // truncation applies to them as well.
            set
            {
                String = value.ToString();
            }
        }

        public override double Real
        {
            get
            {
                double v;
                if (Double.TryParse(value, out v))
                {
                    return v;
                }
                else
                {
                    return 0.0;
                }
            }
            set
            {
                String = value.ToString();
            }
        }

        /// <summary>
        /// Any text is accepted, so this always reports success. The length trim is the only change
        /// made to the input.
        /// </summary>
        public override bool tryParse(String val)
        {
            String = val;
            return true;
        }

        public override void resetToDefault()
        {
            value = string.Empty;
        }

        /// <summary>
        /// A string has no children: both indexers return null and ItemCount is 0.
        /// </summary>
        public override Instance this[int inx]
        {
            get { return null; }
        }

        public override Instance this[String item_name]
        {
            get { return null; }
        }

        public override int ItemCount
        {
            get { return 0; }
            set { throw new Exception("The method or operation is not implemented."); }
        }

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

        public override bool _offset_walker(iOffsetExtractor builder, System.Collections.Generic.Stack<int> index)
        {
            // An unsized string is written with a one-byte length prefix, so its width depends on
            // the current text. A sized one always occupies Length bytes, so Length 8 gives
            // const_offset(8) whatever the content.
            if (type.Length == 0)
            {
                builder.indirect_offset((string.IsNullOrEmpty(value) ? 0 : value.Length));
            }
            else
            {
                builder.const_offset(type.Length);
            }
            return true;
        }
    }
}
