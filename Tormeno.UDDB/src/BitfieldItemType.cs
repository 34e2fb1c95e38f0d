using System;

namespace Tormeno.UDDB
{
    /// <summary>
    /// объявление элемента битфилда
    /// </summary>
    public class BitfieldItemType : SimpleType
    {
        /// <summary>
        /// Bit position of the item's lowest bit inside the owning bitfield; set by the owner from
        /// the running total of preceding item lengths, not by init.
        /// </summary>
        private int offset;	// смещение в битовом поле
        private int bitlength;	// длина битового поля

        /// <summary>
        /// Inclusive limits and default for the item value; saturate clamps to min and max, and
        /// validate requires min &lt; max and min &lt;= def &lt;= max.
        /// </summary>
        private long max, min, def;    // пределы элемента

        public BitfieldItemType()
        {

        }

        /// <summary>
        /// сравнение типов
        /// </summary>
        /// <param name="t">сравниваемый тип</param>
        /// <returns>true - равны</returns>
        public override bool Equals(Type t)
        {
            BitfieldItemType it = t as BitfieldItemType;
            if (it == null) return false;  // если не тот тип чтобы сравнивать - сразу вылет

            return (
			    (this.offset == it.offset) &&
                (this.bitlength == it.bitlength) &&
			    (this.max == it.max) &&
			    (this.min == it.min) &&
			    (this.def == it.def) &&
                base.Equals(t)
                );
        }
        /// <summary>
        /// Hash uses only the base part, so items that differ only in offset, length or limits
        /// share a hash; this stays consistent with Equals, which checks those fields as well.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// создает новый экземпляр типа
        /// </summary>
        public override Instance instantiate()
        {
            return new BitfieldItemInstance(this);
        }

        /// <summary>
        /// возвращает метатип данного объекта - для контроля
        /// </summary>
        /// <returns>метатип</returns>
        public override MetaType MetaType { get { return MetaType.BitfieldItem; } }

        /// <summary>
        /// полное клонирование типа
        /// </summary>
        /// <param name="new_parent">интерфейс-хозяин</param>
        /// <returns>новый тип-клон</returns>
        public override Type clone(Interface new_parent)
        {
            BitfieldItemType b = new BitfieldItemType();
            b.Parent = new_parent;   // кто
            b.copyFrom(this);       // откуда
            return b;
        }

        /// <summary>
        /// полное копирование типа
        /// </summary>
        /// <param name="base_type">тип-источник, которому нужно стать равным</param>
        public override void copyFrom(Type base_type)
        {
            BitfieldItemType type = (BitfieldItemType)base_type;
            base.copyFrom((Type)type);

            this.offset = type.offset;
            this.bitlength = type.bitlength;
            this.max = type.max;
            this.min = type.min;
            this.def = type.def;
        }

        /// <summary>
        /// Инициация типа
        /// </summary>
        /// <param name="st">Предопределенное состояние</param>
        /// <param name="tm">Неограниченый источник ссылок на типы</param>
        /// <returns>true - ok</returns>
        public override bool init(Typedef st, TypeManager tm)
        {
            // Base init runs first so Name and src_line are available for the error messages
            // below.
            base.init(st, tm);

            if (st.size != null)
            {
                // A failed parse reports an error but still returns true; TryParse leaves
                // bitlength at 0, which validate later reports as an invalid size.
                if (!int.TryParse(st.size, out this.bitlength))
                    Type.error(this, st.src_line, "Битовый размер элемента битового поля должен быть целым числом.");
            }

            // инициализация пределов
            max = (1L << bitlength) - 1L;
            min = 0;
            def = 0;

            if (st.max != null)
            {
                if (!long.TryParse(st.max, out this.max))
                    Type.error(this, st.src_line, "Параметр 'max' должен быть целым числом.");
            }

            if (st.min != null)
            {
                if (!long.TryParse(st.min, out this.min))
                    Type.error(this, st.src_line, "Параметр 'min' должен быть целым числом.");
            }

            if (st.def != null)
            {
                if (!long.TryParse(st.def, out this.def))
                    Type.error(this, st.src_line, "Параметр 'default' должен быть целым числом.");
            }

            if (st.string_length != null)   // недопустимый атрибут
                Type.error(this, st.src_line, "Параметр 'length' для типа 'integer' не имеет смысла.");

            return true;
        }

        /// <summary>
        /// Проверка правильности инициации
        /// </summary>
        /// <returns>0 - ok</returns>
        public override int validate()
        {
            int did = 0;

            if (this.Name == null || this.Name == string.Empty)
            {
                Type.error(this, "Безымянный bitfield item.");
                did++;
            }

            // The upper bound of 63 keeps 1L << bitlength within long; at 64 the shift count wraps
            // to 0 and the mask would become 0.
            if (this.bitlength < 1 || this.bitlength > 63)
            {
                Type.error(this, "Некорректный размер bitfield item [" + this.bitlength.ToString() + "].");
                did++;
            }

            // This check uses the current bitlength, so it can misfire when the length was already
            // reported invalid above.
            if (this.max > (1L << this.bitlength) - 1L)
            {
                Type.error(this, "Максимальный предел больше максимально возможного значения.");
                did++;
            }

            if (this.min < 0)
            {
                Type.error(this, "Минимальный предел меньше минимально возможного значения.");
                did++;
            }

            if (this.def < this.min)
            {
                Type.error(this, "Значение по умолчанию меньше минимального предела.");
                did++;
            }

            if (this.def > this.max)
            {
                Type.error(this, "Значение по умолчанию больше максимального предела.");
                did++;
            }

            // An item needs at least two distinct values; with max equal to min it is rejected.
            if (this.max <= this.min)
            {
                Type.error(this, "Максимальный предел меньше либо равен минимальному пределу.");
                did++;
            }
            return base.validate() + did;
        }

        /// <summary>
        /// Загрузка объекта битового элемента из бинарного потока
        /// </summary>
        /// <param name="inst">запрашивавший инстанц</param>
        /// <param name="st">бинарный поток</param>
        /// <returns>значение целочисленного типа</returns>
        public override bool deserialize(Instance inst, Libs.BinaryStream st)
        {
            // nothing deserialize because bitfield item are not deserialized
            return true;
        }

        /// <summary>
        /// Загрузка объекта битового элемента из текстового потока
        /// </summary>
        /// <param name="inst">запрашивавший инстанц</param>
        /// <param name="st">текстовый поток</param>
        /// <returns>значение целочисленного типа</returns>
        public override bool deserialize(Instance inst, Libs.StringStream st)
        {
            string val;

            // Only a plain integer token is accepted; range clamping happens when inst.String
            // parses the value.
            if (st.pop_token(out val) != Libs.StringStream.Token.IntegerDigit)
                return false;

            inst.String = val;

            return true;

        }

        /// <summary>
        /// Загрузка объекта битового элемента в бинарный поток
        /// </summary>
        /// <param name="st">бинарный поток</param>
        /// <param name="inst">запрашивавший инстанц</param>
        public override bool serialize(Libs.BinaryStream st, Instance inst)
        {
            // nothing serialize because bitfield item are not serialized
            return true;
        }

        /// <summary>
        /// Выгрузка объекта в текстовый поток
        /// </summary>
        /// <param name="st">текстовый поток</param>
        /// <param name="inst">запрашивавший инстанц</param>
        public override bool serialize(Libs.StringStream st, Instance inst)
        {
            st.push(inst.String);
            return true;
        }

        /// <summary>
        /// размер элемента битового поля
        /// </summary>
        public override int Bitsize
        {
            get
            {
                return this.bitlength;
            }
        }

        /// <summary>
        /// текстовое описание элемента битового поля - для отладки
        /// </summary>
        /// <returns>текст</returns>
        public override string ToString()
        {
            return Name + " - " + "bitfield item[" + bitlength + "]";
        }

        /// <summary>
        /// Длина битового элемента
        /// </summary>
        public int BitLength
        {
            get { return this.bitlength; }
            set { this.bitlength = value; }
        }

        /// <summary>
        /// Смещение бит.объекта в битовом поле
        /// </summary>
        public int Offset
        {
            get { return this.offset; }
            set { this.offset = value; }
        }

        /// <summary>
        /// Максимум для значения
        /// </summary>
        public long Max
        {
            get { return this.max; }
            set { this.max = value; }
        }

        /// <summary>
        /// Минимум для значения
        /// </summary>
        public long Min
        {
            get { return this.min; }
            set { this.min = value; }
        }

        /// <summary>
        /// Значение по умолчанию
        /// </summary>
        public long Default
        {
            get { return this.def; }
            set { this.def = value; }
        }
        /// <summary>
        /// Ограничить значение пределами max и min
        /// </summary>
        /// <param name="v"></param>
        public void saturate(ref long v)
        {
            if (v < this.min) v = min;
            if (v > this.max) v = max;
        }

        public override void save(Libs.XWriteStream st)
        {
            // The node is opened with tag 12, which marks an item record. The field order written
            // below must match the order load reads them back.
            st.open(12);
            {
                base.save(st);

                Libs.StreamStuff.push(st.Node.Data, this.max);
                Libs.StreamStuff.push(st.Node.Data, this.min);
                Libs.StreamStuff.push(st.Node.Data, this.def);

                Libs.StreamStuff.push(st.Node.Data, this.bitlength);
            }
            st.close();
        }

        public override void load(Libs.XReadStream st)
        {
            // Offset is not stored; the loader of the owning bitfield recomputes it from the
            // lengths of the preceding items.
            base.load(st);

            this.max = Libs.StreamStuff.pop_long(st.Node.Data);
            this.min = Libs.StreamStuff.pop_long(st.Node.Data);
            this.def = Libs.StreamStuff.pop_long(st.Node.Data);

            this.bitlength = Libs.StreamStuff.pop_int(st.Node.Data);
        }

    }
}
