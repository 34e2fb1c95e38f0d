/*
 * Models a floating-point field type that stores each value in a SerialStream as either 32 or 64
 * bits, chosen by BinaryType. It can be built from a Tormeno.Net.Desc real descriptor, which fixes
 * that width from the descriptor's byte size. load and save both dispatch on BinaryType and throw
 * ArgumentOutOfRangeException for any width other than F32 or F64.
 */
using System;
using Tormeno.Net.Desc;
using Tormeno.Net.Libs;
using TELSAVEL.Net.Services.Probe.Lib;

namespace TELSAVEL.Net.Services.Probe.Data {
    public class RealType : Type {
        Hash hash = new Hash();

        public RealType(string name, eBinaryType bt) : base(name, eMetaType.Real, bt)
        {
        }

        /// <summary>
        /// A size of 4 selects F32, and any other size, such as 8 or 2, selects F64. The
        /// descriptor's Text becomes Desc here.
        /// </summary>
        public RealType(Tormeno.Net.Desc.RealType t) : this(t.Name, t.Size == 4 ? eBinaryType.F32 : eBinaryType.F64)
        {
            Title = t.Title;
            Desc = t.Text;
        }

        public iValue makeInstance(double v) {
            return new RealValue(v);
        }

        public override iValue makeInstance() {
            return new RealValue();
        }

        public override iValue load(SerialStream st) {
            double v = 0.0;
            
            switch (BinaryType) {
                case eBinaryType.F32:
                    // ToSingle only reads the host buffer at ReadPosition, so the pop_uint call,
                    // whose result is discarded, is what moves the stream past the four bytes.
                    v = BitConverter.ToSingle(st.Host, st.ReadPosition);
                    st.pop_uint();
                    break;
                case eBinaryType.F64:
                    // The 64 bits are reinterpreted as they are, with no numeric conversion.
                    v = BitConverter.Int64BitsToDouble(st.pop_long());
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return new RealValue(v);
        }

        public override void save(SerialStream st, iValue val) {
            double r = val.asReal();
            
            switch (BinaryType) {
                case eBinaryType.F32:
                    // The double is narrowed to float before its bits are pushed, so 0.1 is stored
                    // as the nearest float rather than the exact double.
                    st.push_int(new FloatUnion((float) r).s32);
                    break;
                case eBinaryType.F64:
                    st.push_long(BitConverter.DoubleToInt64Bits(r));
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
