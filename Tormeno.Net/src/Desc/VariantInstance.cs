/*
 * Holds a variant value as a growing byte buffer and moves it between text, binary streams and
 * other instances. Bytes are added with append or replaced wholesale through copyFrom and the
 * Value setter, and Length tracks the buffer's write position. The text form is a bracketed list
 * of byte numbers, written by render and read back by parse, while the binary form used by save,
 * load and update is a one-byte count followed by the bytes. castTo and castFrom convert through
 * the other instance's binary save and load. Because several methods read the same buffer, each
 * resets its read position before reading from the start.
 */
using System;
using System.Dynamic;
using Tormeno.Net.Libs;
using Tormeno.UDDB.Libs;

namespace Tormeno.Net.Desc
{
    public class VariantInstance : Instance
    {
        private iVariantType type;
        /// <summary>
        /// Stored bytes; the write position marks their end, as Length shows.
        /// </summary>
        private SerialStream buff;

        /// <summary>
        /// Variants made without a type share the static default_type.
        /// </summary>
        public VariantInstance() : this(default_type) { }

        public VariantInstance(iVariantType t) {
            type = t;
            buff = new SerialStream(256);
        }

        public SerialStream VariantValue { get { return buff; } }

        /// <summary>
        /// Setting Length moves the write position, so it can shorten the value without clearing
        /// the buffer.
        /// </summary>
        public int Length {
            get { return buff.WritePosition; }
            set { buff.WritePosition = value; }
        }

        public VariantInstance append(byte v) {
            buff.push(v);
            return this;
        }

        public VariantInstance append(byte[] src, int offset = 0, int length = -1) {
            // A negative length means the rest of src from offset, e.g. a 10-byte array with
            // offset 4 appends 6 bytes.
            var len = length < 0 ? src.Length - offset : length;
            buff.write(src, offset, len);
            return this;
        }

        /// <summary>
        /// Reads and writes the host array by absolute position, independent of the read position.
        /// </summary>
        public byte this[int inx] {
            get { return buff.Host[inx]; }
            set { buff.Host[inx] = value; }
        }

        public int copyTo(byte[] dest, int offset) {
            // Rewinding first makes the copy start at byte 0; the result is whatever read reports.
            buff.ReadPosition = 0;
            return buff.read(dest, offset, Length);
        }

        public int copyFrom(byte[] src, int offset, int len) {
            // Clearing first makes this a replacement, not an append.
            buff.clear();
            return buff.write(src, offset, len);
        }

        public override iType Class { get { return type; } }

        public override dynamic Value {
            // The getter returns the instance itself, not a byte array.
            get { return this; }

            set {
                if (value is byte[])
                    copyFrom((value as byte[]), 0, (value as byte[]).Length);
                else if (value is VariantInstance)
                    copyFrom(value as VariantInstance);
                else
                    throw new InstanceTypeMissmatchException(value.GetType() + " not assignable to VariantInstance");
            }
        }

        public override void copyFrom(Instance other) {
            VariantInstance v = other as VariantInstance;
            if (v == null)
                throw new InstanceTypeMissmatchException();
            // The source's read position is rewound, a change visible on the source, so that its
            // copy starts at its first byte.
            buff.clear();
            v.buff.ReadPosition = 0;
            buff.copyFrom(v.buff, -1);
        }

        public override void parse(string value) {
            buff.clear();
            // Null or empty text leaves an empty value instead of failing.
            if (string.IsNullOrEmpty(value)) return;
            StringStream st = new StringStream(value, null);
            parse(st);
        }

        private void parse(StringStream st) {

            buff.clear();

            // The text must open with a square bracket, as render writes it; anything else is
            // rejected before any byte is stored.
            if (!st.try_skip_token(StringStream.Token.ArrayOpenBracket))
                throw new InstanceSerializationException("Unrecognized variant pattern");

            // Each positional element must be an integer from 0 to 255 and is pushed in order,
            // e.g. [1,300] stores 1 and then throws on 300 with one byte already held.
            st.try_parse_keyvalue_list(StringStream.Token.ArrayCloseBracket,
                (index, stream) =>
                {
                    int value = 0;
                    if (!stream.try_pop_int(out value))
                        throw new InstanceArgumentException("Несовместимый тип инициализатора для variant - " + value);
                    if (value < byte.MinValue || value > byte.MaxValue)
                        throw new InstanceArgumentException((buff.Length + 1) + "-ый элемент выходит за допустимые пределы [0, 255].");
                    buff.push((byte)value);
                },
                (name, stream) =>
                {
                    throw new InstanceSerializationException("Тип 'variant' не поддерживает именованные элементы");
                });
        }

        public override void render(StringStream dest) {
            // Writes the bytes between square brackets, separated by commas, in the form parse
            // expects; an empty value gives [].
            buff.ReadPosition = 0;
            int count = buff.Length;
            dest.push('[');
            for (int i = 0; i < count; i++) {
                dest.push(buff.Host[i]);
                if (i < count - 1)
                    dest.push(',');
            }
            dest.push(']');
        }

        public override void resetToDefault() {
            buff.clear();
        }

        /// <summary>
        /// Cast this to any instance type
        /// </summary>
        public bool castTo(Instance inst) {
            // Rewound so the target loads from the first byte. A variant target copies the bytes;
            // any other target reads its binary form from them, and success needs load to finish
            // without throwing and buff.Length to be zero afterwards.
            buff.ReadPosition = 0;
            if (inst.Class.MetaType == eMetaType.Variant) {
                inst.copyFrom(this);
                return true;
            }
            try { inst.load(buff); }
            catch { return false; }
            return buff.Length == 0;
        }

        /// <summary>
        /// Cast any instance to this variant
        /// </summary>
        public bool castFrom(Instance inst) {
            // Another variant gives its bytes as they are, as castTo gives them to one.
            if (inst.Class.MetaType == eMetaType.Variant) {
                copyFrom(inst);
                return true;
            }
            // Any other instance writes its binary form into the cleared buffer; an exception from
            // save turns into false, keeping whatever bytes were already written.
            buff.clear();
            try { inst.save(buff); }
            catch { return false; }
            return true;
        }

                public override void save(SerialStream st) {
            // Binary layout is one count byte and then that many bytes, e.g. the value {10,11} is
            // written as 2,10,11; load reads the same layout back.
            buff.ReadPosition = 0;
            byte count = (byte)buff.Length;
            st.push(count);
            if (st.copyFrom(buff, count) != count)
                throw new InstanceSerializationException();
        }

        public override void load(SerialStream st) {
            buff.clear();
            // A negative count from pop is rejected, and so is a stream that yields fewer bytes
            // than the count.
            int length = st.pop();
            if (length < 0)
                throw new InstanceSerializationException();
            if (buff.copyFrom(st, length) != length)
                throw new InstanceSerializationException();
        }

        /// <summary>
        /// Загрузить новое значение из потока с измерением его байтовой длины.
        /// Была ли замена отличного значения?
        /// </summary>
        public override bool update(SerialStream st) {
            bool updated = false;
            int length = st.pop();
            if (length < 0)
                throw new InstanceSerializationException();
            if (length != buff.Length)
                updated = true;
            else {
                // With equal lengths, bytes are compared in place from both read positions without
                // consuming them, e.g. stored {1,2} against incoming 2,1,3 differs at the second
                // byte and gives true; the value is replaced either way.
                int pr = st.ReadPosition;
                int bp = buff.ReadPosition;
                for (int i = 0; i < length; i++)
                    if (buff.Host[bp++] != st.Host[pr++]) {
                        updated = true;
                        break;
                    }
            }
            buff.clear();
            if (buff.copyFrom(st, length) != length)
                throw new InstanceSerializationException();
            return updated;
        }

        public override void save(StringStream st) {
            render(st);
        }

        public override void load(StringStream st) {
            parse(st);
        }

        public override bool Equals(Instance other) {
            VariantInstance n = other as VariantInstance;
            // Comparing with anything other than a variant throws instead of returning false.
            if (n == null)
                throw new InstanceTypeMissmatchException();
            return buff.Equals(n.buff);
        }

        public override string ToString() {
            StringStream st = new StringStream();
            render(st);
            return st.ToString();
        }

        protected override int InternalGetHashCode() {
            // Mixes every stored byte, e.g. {1,2} gives (0*397)^1 = 1, then (1*397)^2 = 399.
            int hash = 0;
            for (int i = 0; i < buff.Length; i++)
                hash = (hash * 397) ^ buff.Host[i];
            return hash;
        }

        public override bool observe(iInstanceObserver observator) {
            return observator.variant(this);
        }

        public override bool TryConvert(ConvertBinder binder, out object result) {
            // A byte[] conversion gets a fresh array of Length bytes, a string conversion gets the
            // rendered text, and any other target goes to the base class.
            if (binder.ReturnType == typeof(byte[])) {
                // A copy of the stored bytes is returned for a byte[] conversion.
                byte[] bytes = new byte[Length];
                copyTo(bytes, 0);
                result = bytes; return true;
            }
            else if (binder.ReturnType == typeof(string)) {
                result = ToString(); return true;
            }
            else
                return base.TryConvert(binder, out result);
        }
        public override bool TrySetIndex(SetIndexBinder binder, object[] indexes, object value) {
            // Only single-index byte access is handled here, against the host array; any failure,
            // such as an out-of-range index or a value that is not a boxed byte, is rethrown as
            // InstanceTypeMissmatchException.
            if (binder.CallInfo.ArgumentCount == 1 && binder.ReturnType == typeof(byte))
                try { buff.Host[(int)indexes[0]] = (byte)value; return true; }
                catch (Exception ex) { throw new InstanceTypeMissmatchException(ex); }
            else
                return base.TrySetIndex(binder, indexes, value);
        }
        public override bool TryGetIndex(GetIndexBinder binder, object[] indexes, out object result) {
            if (binder.CallInfo.ArgumentCount == 1 && binder.ReturnType == typeof(byte))
                try { result = buff.Host[(int)indexes[0]]; return true; }
                catch (Exception ex) { throw new InstanceTypeMissmatchException(ex); }
            else
                return base.TryGetIndex(binder, indexes, out result);
        }

        static iVariantType default_type = new VariantType();
    }
}
