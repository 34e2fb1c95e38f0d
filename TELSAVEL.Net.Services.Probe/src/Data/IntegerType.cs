/*
 * Describes an integer data type whose width and sign come from its binary type, and moves its
 * values to and from a serial stream. The second constructor builds it from a description integer
 * type, getting the binary type from that type's size and sign through getBinaryType. save narrows
 * the value's 64-bit integer to that width before pushing it. load pops the same width and widens
 * it back into a long, so both switch on the same binary type for a value to round-trip.
 */
namespace TELSAVEL.Net.Services.Probe.Data
{
    using System;
    using Tormeno.Net.Desc;
    using Tormeno.Net.Libs;

    public class IntegerType : Type
    {
        public IntegerType(string name, eBinaryType bt) :
            base(name, eMetaType.Integer, bt)
        {
        }

        /// <summary>
        /// Title and Desc are set here, after the base constructor has run. They feed getHash, so
        /// they must be set before the hash is first taken.
        /// </summary>
        public IntegerType(Tormeno.Net.Desc.IntegerType t) :
            this(t.Name, t.getBinaryType())
        {
            Title = t.Title;
            Desc = t.Text;
        }

        public iValue makeInstance(long v)
        {
            return new IntegerValue(v);
        }
        public override iValue makeInstance()
        {
            return new IntegerValue(0L);
        }

        public override void save(Tormeno.Net.Libs.SerialStream st, iValue val)
        {
            // Each cast keeps only the low bits of the target width: for U8, a value of 300 is
            // written as 44.
            long v = val.asInteger();
            switch (BinaryType)
            {
                case eBinaryType.U8:
                    st.push_byte((byte)v);
                    break;

                case eBinaryType.U16:
                    st.push_ushort((ushort)v);
                    break;

                case eBinaryType.U32:
                    st.push_uint((uint)v);
                    break;

                case eBinaryType.U64:
                    st.push_ulong((ulong)v);
                    break;

                case eBinaryType.S8:
                    st.push_sbyte((sbyte)v);
                    break;

                case eBinaryType.S16:
                    st.push_short((short)v);
                    break;

                case eBinaryType.S32:
                    st.push_int((int)v);
                    break;

                case eBinaryType.S64:
                    st.push_long(v);
                    break;

                // A binary type outside the eight integer widths cannot be encoded and throws.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        public override iValue load(Tormeno.Net.Libs.SerialStream st)
        {
            long v = 0;
            switch (BinaryType)
            {
                case eBinaryType.U8:
                    v = st.pop_byte();
                    break;

                case eBinaryType.U16:
                    v = st.pop_ushort();
                    break;

                case eBinaryType.U32:
                    v = st.pop_uint();
                    break;

                case eBinaryType.U64:
                    v = st.pop_long();
                    break;

                case eBinaryType.S8:
                    v = st.pop_sbyte();
                    break;

                case eBinaryType.S16:
                    v = st.pop_short();
                    break;

                case eBinaryType.S32:
                    v = st.pop_int();
                    break;

                case eBinaryType.S64:
                    v = st.pop_long();
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
            // Unsigned widths widen without sign, so a U8 byte of 200 loads as 200. Signed widths
            // sign-extend, so the same byte under S8 loads as -56.
            return new IntegerValue(v);
        }
    }
}
