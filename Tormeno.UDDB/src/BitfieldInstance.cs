/*
 * Represents a value of a bitfield type as one 64-bit number plus one child instance per declared
 * item, each child reading and writing its own bit range of that number. The constructor builds
 * the children in the type's item order, links them back through Parent and then applies their
 * defaults. Setting the whole value splits it into item slices; each child clamps its slice and
 * writes it back through used_by_field_only_value. Text and binary reading and writing are passed
 * on to the type, and offset queries are worked out from the items.
 */
using System;
using System.Collections.Generic;

namespace Tormeno.UDDB
{
    public class BitfieldInstance : Instance
    {
        /// <summary>
        /// Packed bits of all items. After construction, only used_by_field_only_value assigns it,
        /// and the item setters call that.
        /// </summary>
        private long value;
        private BitfieldType type;
        private List<BitfieldItemInstance> fields;

        public BitfieldInstance(BitfieldType t)
            : base(t)
        {
            this.type = t;
            this.value = 0;
            this.fields = new List<BitfieldItemInstance>(this.type.FieldCount);
            // Child i is built from type.getField(i), so child indexes match the type's item order
            // and the index path used by _offset_walker.
            for (int i = 0; i < this.type.FieldCount; i++)
            {
                BitfieldItemInstance item = new BitfieldItemInstance(this.type.getField(i));
                // Parent has to be set before resetToDefault runs below, because each item setter
                // reads and writes the parent's number.
                item.Parent = this;
                this.fields.Add(item);
            }
            // вызов инициализации
            this.resetToDefault();
        }
        public override Type Type { get { return this.type; } }
        public override long Integer
        {
            get
            {
                return this.value;
            }
            set
            {
                for (int i = 0; i < this.fields.Count; i++)
                {
                    BitfieldItemInstance field_instance = this.fields[i];
                    BitfieldItemType it = (BitfieldItemType)field_instance.Type;
                    // Each item takes its slice of the given number, and its own setter then
                    // clamps it. E.g. item A at offset 0 with 4 bits and item B at offset 4 with 4
                    // bits and Max 5: 0xAB gives A = 11 and B = 10, which is clamped to 5, so the
                    // stored value becomes 0x5B. Input bits outside every item are dropped.
                    field_instance.Integer = (value >> it.Offset) & ((1L << it.BitLength) - 1);
                }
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
                // The cast truncates toward zero, so 5.9 stores 5 and -5.9 stores -5 before the
                // items clamp their slices.
                this.Integer = (long)value;
            }
        }
        public override string String
        {
            get
            {
                return this.Integer.ToString();
            }
            set
            {
                // Text that is neither an integer nor a readable brace form resets every item to
                // its default. This also discards items that a partly read brace form had already
                // set.
                if (!this.tryParse(value)) this.resetToDefault();
            }
        }
        /// <summary>
        /// Попытка установить значение, возможен нулевой результат.
        /// </summary>
        /// <param name="val">Строка с даными для установки</param>
        /// <returns>true - установка успешна, false - неудача</returns>
        public override bool tryParse(string val)
        {
            long l;
            // A plain decimal number is split across the items by the Integer setter.
            if (Int64.TryParse(val, out l))
            {
                Integer = l;
                return true;
            }
            else
            {
                // Other text goes to the type's text reader, which accepts the "{name:value, ...}"
                // form and returns false on any unexpected token.
                Libs.StringStream st = new Libs.StringStream();
                st.push(val);
                return deserialize(st);
            }
        }

        /// <summary>
        /// Обнуление значения экземпляра типа в значение по умолчанию
        /// </summary>
        public override void resetToDefault()
        {
            for (int i = 0; i < this.fields.Count; i++)
            {
                this.fields[i].resetToDefault();
            }
        }

        /// <summary>
        /// Доступ к элементу по индексу
        /// </summary>
        public override Instance this[int inx]
        {
            get
            {
                // An index out of range gives null rather than throwing.
                if (inx >= ItemCount || inx < 0)
                    return null;
                else
                    return fields[inx];
            }
        }
        /// <summary>
        /// Доступ к элементу по имени
        /// </summary>
        public override Instance this[string item_name]
        {
            get
            {
                for (int i = 0; i < fields.Count; i++)
                {
                    // The first item with an equal name wins, and no match gives null.
                    if (fields[i].Name == item_name)
                    {
                        return fields[i];
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// количество элементов битового поля
        /// </summary>
        public override int ItemCount
        {
            get
            {
                return this.fields.Count;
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


        public override bool _offset_walker(iOffsetExtractor builder, Stack<int> index)
        {
            if (index == null)
            {
                // With no index path, the offset of the whole value is the byte size of its
                // underlying integer type.
                builder.const_offset(type.Type.Bytesize);
                return true;
            }

            // The top of the path picks an item and is popped. Its bit offset is the sum of the
            // lengths of the earlier items; e.g. lengths 3, 5 and 2 with index 2 give 8. Peek
            // throws on an empty stack.
            int val = index.Peek();
            index.Pop();

            int offset = 0;

            for (int i = 0; i < val; i++ )
            {
                offset += fields[i].BitLength;
            }

            builder.bit_offset(offset);


            return true;
        }

        /// <summary>
        /// Установка значения битового поля без проверки ограничения на диапазон
        /// Только для элементов битового поля
        /// </summary>
        public long used_by_field_only_value
        {
            get { return this.value; }
            // Stores the bits exactly as given, with no clamping or masking, so the caller must
            // already have merged its slice with the other items' bits.
            set { this.value = value; }
        }
    }
}
