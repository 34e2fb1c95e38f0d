/*
 * Views one item of a bitfield value. It stores nothing itself and reads or writes its bit range
 * inside the number held by the parent BitfieldInstance, which sets Parent after construction. The
 * item's type supplies the offset, length, limits and default. Binary reading and writing are
 * no-ops on the item type, because the parent carries the whole number.
 */
using System;
using System.Collections.Generic;

namespace Tormeno.UDDB
{
    public class BitfieldItemInstance : Instance
    {
        private BitfieldItemType type;

        public BitfieldItemInstance(BitfieldItemType t)
            : base(t)
        {
            this.type = t;
            Name = type.Name;
        }

        public override Type Type
        {
            get { return this.type; }
        }

        public override long Integer
        {
            get
            {
                // Shifts the parent's number down by Offset and masks BitLength bits. E.g. offset
                // 4, length 3 and parent 0xAF give 0xA & 7 = 2.
                return (Parent.Integer >> type.Offset) & ((1L << type.BitLength) - 1);
            }
            set
            {
                // The value is clamped to [Min, Max] first. Then the item's bits are cleared in
                // the parent's number and the clamped value is masked and shifted in. E.g. offset
                // 4, length 3, parent 0xFF and value 2: 0xFF & ~0x70 = 0x8F, then 0x8F | 0x20 =
                // 0xAF.
                long val = value;
                type.saturate(ref val);

                long one = Parent.Integer & ~(((1L << type.BitLength) - 1) << type.Offset);
                (Parent as BitfieldInstance).used_by_field_only_value = one | ((val & ((1L << type.BitLength) - 1)) << type.Offset);
            }
        }
        public override double Real
        {
            get
            {
                return this.Integer;
            }
            set
            {
                this.Integer = (long)value;
            }
        }
        public override string String
        {
            get { return this.Integer.ToString(); }
            set
            {
                // Non-integer text resets the item to its default instead of leaving it unchanged.
                if (!this.tryParse(value)) this.resetToDefault();
            }
        }

        /// <summary>
        /// Only a decimal integer is accepted. Out-of-range numbers still return true, because the
        /// Integer setter clamps them.
        /// </summary>
        public override bool tryParse(string val)
        {
            long l;
            if (Int64.TryParse(val, out l))
            {
                Integer = l;
                return true;
            }
            return false;
        }
        public override void resetToDefault()
        {
            // The default also passes through the clamping setter and is stored in the parent's
            // bits.
            this.Integer = this.type.Default;
        }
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
        /// длина элемента битового поля, необходима для выравнивания противоположного конца в битах
        /// </summary>
        public int BitLength { get { return this.type.BitLength; } }

        public override bool _offset_walker(iOffsetExtractor builder, Stack<int> index)
        {
            // The index path is not used; the item reports its own bit offset directly.
            builder.bit_offset(type.Offset);

            return true;
        }
    }
}
