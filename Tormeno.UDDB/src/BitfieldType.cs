/*
 * Describes a bitfield type: an underlying integer type split into consecutive named bit items,
 * optionally extending another bitfield whose items come first. init builds it from a parsed
 * Typedef and gives each item an offset equal to the summed lengths before it. validate then
 * checks names, lengths and fit against the integer's bit size. Binary data and the plain text
 * form carry the whole integer, while human-readable text uses a "{name:value, ...}" list that is
 * read back item by item. save and load store the integer's name, the base name and the items, and
 * load works the offsets out again.
 */
using System;
using System.Collections.Generic;
using Tormeno.UDDB.Libs;

namespace Tormeno.UDDB
{
    /// <summary>
    /// битовое поле
    /// </summary>
    public class BitfieldType : SimpleType
    {
        private List<BitfieldItemType> fields;	    // элементы битового поля
        private IntegerType type;				    // встроенный тип целочисленного типа
        private BitfieldType base_type;		        // предок - тип от которого наследуются все остальные

        public BitfieldType()
        {
            this.fields = new List<BitfieldItemType>();
        }
        /// <summary>
        /// сравнение типов
        /// </summary>
        /// <param name="t">сравниваемый тип</param>
        /// <returns>true - равны</returns>
        public override bool Equals(Type t)
        {
            BitfieldType it = t as BitfieldType;
            if (it == null) return false;  // если не тот тип чтобы сравнивать - сразу вылет

            // Checking the counts first keeps the pairwise item loop below within the other type's
            // list.
            if (this.fields.Count != it.fields.Count) return false;
            if (!safeEquals(this.type, it.type)) return false;
            if (!safeEquals(this.BaseType, it.BaseType)) return false;

            for (int i = 0; i < this.fields.Count; i++)
            {
                if (!this.fields[i].Equals(it.fields[i])) return false;
            }

            return base.Equals(t);
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// создает новый экземпляр данного типа
        /// </summary>
        public override Instance instantiate()
        {
            return new BitfieldInstance(this);
        }

        /// <summary>
        /// возвращает метатип данного объекта - для контроля
        /// </summary>
        /// <returns>метатип</returns>
        public override MetaType MetaType { get { return MetaType.Bitfield; } }

        public override void die()
        {
            this.base_type = null;
            this.type = null;
            this.fields.Clear();
            base.die();
        }

        /// <summary>
        /// Инициация типа битового поля
        /// </summary>
        /// <param name="st">предопределенное состояние</param>
        /// <param name="tm">менеджер типов</param>
        /// <returns></returns>
        public override bool init(Typedef st, TypeManager tm)
        {
            base.init(st, tm);

            // Running bit position: each item gets the current total as its Offset, then adds its
            // own length.
            int total_length = 0;

            // Every path through init must reach closeCompoundType, the early returns below too.
            Analyzer.Collector.openCompoundType(this);


            this.convAttr2Flags();
            // если наследуемся от другого типа, то инпортим все его элементы и себя приравниваем к нему
            if (!string.IsNullOrEmpty(st.parent))
            {
                string err;
                // On failure, resolve returns null and puts the message in err, which is reported
                // before leaving.
                Type bt = tm.resolve(st.parent, out err);
                if (bt == null)
                {
                    error(this, st.src_line, err);
                    Analyzer.Collector.closeCompoundType();
                    return false;
                }

                // приведение к битовому полю
                this.base_type = bt as BitfieldType;
                if (this.base_type == null)
                {
                    error(this, st.src_line, "Наследование возможно только от типа bitfield.");
                    Analyzer.Collector.closeCompoundType();
                    return false;
                }

                // копируем (импортим) к себе все необходимое
                this.base_type = tm.importSuperType(this.base_type) as BitfieldType;

                // копирование элементов
                for (int i = 0; i < base_type.FieldCount; i++)
                {
                    // Inherited items take offsets from 0 upward in the base's order; e.g. base
                    // items of 3 and 5 bits get offsets 0 and 3, and total_length reaches 8.
                    BitfieldItemType w = base_type.getField(i);
                    w.Offset = total_length;
                    total_length += w.BitLength;
                    addField(w);
                }

                this.copyAllInheretedFlags(this.base_type);
            }

            // These four attributes are reported as errors but do not stop init, which goes on and
            // can still return true.
            if (st.max != null) error(this, st.src_line, "Параметр 'max' для типа 'bitfield' не имеет смысла.");

            if (st.min != null) error(this, st.src_line, "Параметр 'min' для типа 'bitfield' не имеет смысла.");

            if (st.def != null) error(this, st.src_line, "Параметр 'default' для типа 'bitfield' не имеет смысла.");

            if (st.string_length != null) error(this, st.src_line, "Параметр 'length' для типа 'bitfield' не имеет смысла.");

            // items

            if (st.items != null)
            {
                foreach (Typedef send in st.items)
                {
                    BitfieldItemType cur = new BitfieldItemType();
                    // The item's init parses its bit length. It must run before Offset is taken
                    // from total_length and the length is added.
                    cur.init(send, tm);
                    // Own items continue after the inherited ones: with 8 inherited bits and items
                    // of 4 and 2 bits, offsets become 8 and 12 and total_length ends at 14.
                    cur.Offset = total_length;
                    total_length += cur.BitLength;
                    addField(cur);
                }
            }


            // For a typedef declaration, init does not import the underlying integer type and
            // leaves it unset.
            if (!st.isTypedef)
            {// если это не типодеф, то нужно импортить основной тип
                // trivial type
                string err;
                Type ct = tm.import(st.type, out err);
                if (ct == null)
                {
                    error(this, st.src_line, err);
                    Analyzer.Collector.closeCompoundType();
                    return false;
                }
                else this.type = ct as IntegerType;

                if (type == null)
                {
                    error(this, st.src_line, "Встроенный тип битового поля должен быть типа integer");
                    Analyzer.Collector.closeCompoundType();
                    return false;
                }

                // An empty unit is taken from the base bitfield when there is one, otherwise from
                // the underlying integer type.
                if(string.IsNullOrEmpty(this.Unit)) this.Unit = (base_type == null) ? this.type.Unit : this.base_type.Unit;                    

                descAndTitleInheritance(this.base_type == null ? null : this.base_type.Title, this.base_type == null ? null : this.base_type.Desc);

            }


            Analyzer.Collector.closeCompoundType();

            return true;
        }


        /// <summary>
        ///	Проверка правильности собранных типов
        /// </summary>
        /// <returns>число ошибок при проверки</returns>
        public override int validate()
        {
            Analyzer.Collector.openCompoundType(this);

            int did = 0;

            if (this.Name == null || this.Name == string.Empty)
            {
                error(this, "Безымянное битовое поле.");
                did++;
            }


            if (this.type == null)
            {
                error(this, "Некорректный встроенный тип битового поля.");
                did++;
            }

            // A derived bitfield must keep the same underlying integer type as its base.
            if (this.base_type != null && !this.base_type.type.Equals(this.type))
            {
                error(this, "Встроенные типы bitfield при наследовании должны быть эквивалентны.");
                did++;
            }

            for (int i = 0; i < this.FieldCount; i++)
            {
                did += fields[i].validate();

                if (this.type != null)
                {
                    // An item longer than the integer is reported, and so is one that overruns its
                    // end. E.g. with a 16-bit integer, an item at offset 12 with 6 bits gives 18 >
                    // 16.
                    if (fields[i].BitLength > this.type.Bitsize)
                    {
                        error(this, "Длина элемента битового поля '" + fields[i].Name + "' больше длины базового типа.");
                        did++;
                    }

                    if ((fields[i].Offset + fields[i].BitLength) > this.type.Bitsize)
                    {
                        error(this, "Элемента битового поля '" + fields[i].Name + "' не укладывается в размер базового типа.");
                        did++;
                    }
                }



                // Every pair with equal names counts as one error, so a name used three times adds
                // three errors.
                for (int j = i + 1; j < this.FieldCount; j++)
                {
                    if (fields[i].Name == fields[j].Name)
                    {
                        error(this, "Элемент битового поля c именем '" + fields[i].Name + "' встречается более одного раза.");
                        did++;
                    }
                }
            }

            int ret = base.validate() + did;

            Analyzer.Collector.closeCompoundType();

            return ret;
        }

        public override int validateAttribute()
        {
            int did = 0;

            foreach (BitfieldItemType i in fields)
            {
                did += i.validateAttribute();
            }

            return did + base.validateAttribute();
        }

        #region Functions

        /// <summary>
        /// полное клонирование типа
        /// </summary>
        /// <param name="new_parent">хозяин клона</param>
        /// <returns>новый тип</returns>
        public override Type clone(Interface new_parent)
        {
            // Parent is set before copyFrom because copyFrom reads Parent as an Interface to reach
            // its TypeManager.
            BitfieldType ci = new BitfieldType();
            ci.Parent = new_parent; // у кого
            ci.copyFrom(this);      // что
            return ci;
        }

        /// <summary>
        /// полное копирование типа
        /// </summary>
        /// <param name="src_type">что копировать</param>
        public override void copyFrom(Type src_type)
        {
            BitfieldType src = (BitfieldType)src_type;
            base.copyFrom(src);

            // у кого копировать
            Interface parent = (Interface)this.Parent;

            // экспорт его (или импорт) к себе
            this.type = (IntegerType)parent.TypeManager.import(src.type);
            this.fields.Clear();
            foreach (BitfieldItemType i in src.fields)
            {
                // Items are replaced by clones owned by the new parent. Each clone's copyFrom
                // copies its offset.
                this.addField((BitfieldItemType)i.clone(parent));
            }

            // The base bitfield is brought into the new parent's type manager as well.
            this.base_type = parent.TypeManager.importSuperType(src.base_type) as BitfieldType;
        }

        /// <summary>
        /// получить список типов, от имени которых этот наследуется.
        /// актуально для bitfield, struct, table  
        /// </summary>
        public override IEnumerable<Type> Dependeces
        {
            get
            {
                // The base bitfield comes first, then the underlying integer type.
                if (this.BaseType != null)
                    yield return this.BaseType;
                yield return this.type;

            }
        }

        /// <summary>
        /// Загружает значение битового поля из бинарного потока
        /// </summary>
        /// <param name="inst"></param>
        /// <param name="st"></param>
        /// <returns></returns>
        public override bool deserialize(Instance inst, Libs.BinaryStream st)
        {
            // The whole value is read as the underlying integer.
            return type.deserialize(inst, st);
        }

        /// <summary>
        /// Загружает значение битового поля из текстового потока
        /// </summary>
        /// <param name="inst"></param>
        /// <param name="st"></param>
        /// <returns></returns>
        public override bool deserialize(Instance inst, Libs.StringStream st)
        {
            string val;
            bool ok = false;

            Libs.StringStream.Token t = st.pop_token(out val);

            switch (t)
            {
                case Libs.StringStream.Token.StructOpenBracket: break;
                // A bare integer sets the whole value through String, which splits it across the
                // items.
                case Libs.StringStream.Token.IntegerDigit: inst.String = val; return true;
                default: return false;
            }

            // Reads "name : integer" pairs until "}"; e.g. "{a: 3, b: 1}". Commas are skipped
            // wherever they appear, and a repeated name is set again by its later pair.
            while (!ok)
            {
                t = st.pop_token(out val);

                switch (t)
                {
                    case Libs.StringStream.Token.Token:
                        Instance eitem = inst[val];
                        // An unknown name, a missing colon or a non-integer value returns false at
                        // once, and items set by earlier pairs keep their new values.
                        if (eitem == null) return false;

                        t = st.pop_token(out val);
                        if (t != Libs.StringStream.Token.Colon) return false;

                        t = st.pop_token(out val);
                        if (t != Libs.StringStream.Token.IntegerDigit) return false;
                        // Goes through the item's String setter, so the number is clamped to that
                        // item's limits.
                        eitem.String = val;
                        break;
                    case Libs.StringStream.Token.Comma: break;

                    case Libs.StringStream.Token.StructCloseBracket: ok = true; break;
                    default: return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Записывает значения битового поля в бинарный поток
        /// </summary>
        /// <param name="inst"></param>
        /// <param name="st"></param>
        /// <returns></returns>
        public override bool serialize(Libs.BinaryStream st, Instance inst)
        {
            return type.serialize(st, inst);
        }

        /// <summary>
        /// Записывает значение битового поля в текстовый поток
        /// </summary>
        /// <param name="st">поток</param>
        /// <param name="inst">значение</param>
        public override bool serialize(Libs.StringStream st, Instance inst)
        {
            // Human mode writes each item as name:value with ", " between them, e.g. "{a:3, b:1}";
            // with no items it writes "{}". The reader above accepts both forms.
            if (st.HumanMode)
            {
                st.push('{');

                for (int i = 0; i < inst.ItemCount; i++)
                {
                    Instance it = inst[i];

                    st.push(it.Name);
                    st.push(':');
                    st.push(it.Integer);
                    if (i != (inst.ItemCount - 1))
                    {
                        st.push(',');
                        st.push(' ');
                    }

                }

                st.push('}');
            }
            else
            {
                // Compact mode writes the packed number only.
                st.push(inst.Integer);
            }

            return true;
        }

        /// <summary>
        /// размер битового поля, обычно совпадает с встроенным типом.
        /// </summary>
        public override int Bytesize
        {
            get
            {
                // With no underlying integer type, 1 byte is reported.
                if (this.type != null) return this.type.Bytesize;
                else return 1;
            }
        }
        /// <summary>
        /// размер битового поля в битах
        /// </summary>
        public override int Bitsize
        {
            get
            {
                // Eight bits per byte, e.g. a 2-byte integer gives 16 bits.
                return this.Bytesize << 3;
            }
        }
        /// <summary>
        /// базовый тип, для наследуемого биового поля.
        /// </summary>
        public override Type BaseType
        {
            get
            {
                return this.base_type;
            }
        }

        /// <summary>
        /// Перегружает данный тип триггерными элементами другого типа
        /// </summary>
        /// <param name="ovr">тип с триггерами-переопределениями</param>
        /// <returns>true - все ок, перегрузка успешна</returns>
        protected override bool overriding(Type ovr)
        {
            BitfieldType bi = (BitfieldType)ovr;
            Interface parent = this.Parent as Interface;

            // копируем все элементы
            this.fields.Clear();
            // The overriding type's items fully replace the current ones, as clones owned by this
            // type's parent.
            foreach (BitfieldItemType mi in bi.fields)
            {
                this.addField((BitfieldItemType)mi.clone(parent));
            }

            return base.overriding(ovr);
        }

        /// <summary>
        /// текстовое описание типа битового поля, для отладки
        /// </summary>
        /// <returns>текст</returns>
        public override string ToString()
        {
            return Name + " - " + "bitfield with " + FieldCount + " items" + " ID:" + ID;
        }

        /// <summary>
        /// добавить элемент в список битов битового поля
        /// </summary>
        /// <param name="it">новый детерминирующий элемент</param>
        public void addField(BitfieldItemType it)
        {
            this.fields.Add(it);
        }

        /// <summary>
        /// получить элемент по индексу
        /// </summary>
        /// <param name="inx">индекс элемента</param>
        /// <returns>экземпляр</returns>
        public BitfieldItemType getField(int inx)
        {
            // The list indexer throws for an index out of range.
            return fields[inx];
        }

        /// <summary>
        /// получить элемент по имени
        /// </summary>
        /// <param name="name">имя искомого элемента</param>
        /// <returns>экземпляр</returns>
        public BitfieldItemType getField(string name)
        {
            // The first item with an equal name is returned, and no match gives null.
            foreach (BitfieldItemType it in fields)
            {
                if (it.Name == name)
                {
                    return it;
                }
            }
            return null;
        }

        /// <summary>
        /// количество элементов в битовом поле
        /// </summary>
        public int FieldCount
        {
            get
            {
                return this.fields.Count;
            }
        }

        /// <summary>
        /// базовый тип битового поля (целочисленный)
        /// </summary>
        public Type Type
        {
            get
            {
                return this.type;
            }
        }

        public override bool isAllDependencesPresent(Dictionary<string, Type> type_pool)
        {
            // Dependencies are looked up by name, the base first when one exists.
            if (this.base_type != null && !type_pool.ContainsKey(this.base_type.Name)) 
                return false;

            return type_pool.ContainsKey(this.type.Name);
        }
        #endregion Functions



        public override void save(XWriteStream st)
        {
            st.open(11);
            {
                base.save(st);

                // The push order here (integer name, base name, items) must match the pop order in
                // load.
                StreamStuff.push(st.Node.Data, this.type.Name);
                // An empty string stands for "no base" and is read back as null.
                StreamStuff.push(st.Node.Data, this.base_type == null ? string.Empty : this.base_type.FullName);

                // The item count written here becomes the node Tag that load checks against the
                // number of children.
                st.open("items", this.fields.Count, null);
                {
                    foreach (BitfieldItemType it in fields)
                    {
                        it.save(st);
                    }
                }
                st.close();
            }
            st.close();
        }

        public override void load(XReadStream st)
        {
            base.load(st);
          
            // The integer type is resolved right away; a resolved type that is not an IntegerType
            // leaves this null.
            this.type = this.quick_resolve(StreamStuff.pop_string(st.Node.Data)) as IntegerType;

            string bt_name = StreamStuff.pop_string(st.Node.Data);
            if (bt_name.Length == 0)
            {
                base_type = null;
            }
            else
            {
                // The base is resolved later through a callback, so base_type stays unset until
                // that callback runs.
                later_resolve(bt_name, delegate(Type t)
                {
                    this.base_type = (BitfieldType)t;
                });
            }

            IXNode itemc = st.open("items");
            if (itemc == null)
                throw new StoreException("Отсутствует список элементов битфилда", null);

            // Tag holds the item count written by save.
            int count = itemc.Tag;
            IXNode item = itemc.Child;
            int offset = 0;

            for (int i = 0; i < count; i++)
            {
                if (item == null)
                    throw new StoreException("Найдено меньше элементов битфилда, чем было заявлено", null);

                BitfieldItemType bit = new BitfieldItemType();
                bit.Parent = this;
                // Offsets are not read from the stream but rebuilt from the lengths, e.g. items of
                // 3, 5 and 4 bits get offsets 0, 3 and 8.
                bit.Offset = offset;
                // The stream's node is moved to the child first, because the item's load reads
                // from st.Node.Data.
                st.Node = item;
                bit.load(st);
                this.addField(bit);
                offset += bit.Bitsize;

                item = item.Next;
            }

            // A child left over after the declared count means the stored list does not match its
            // count.
            if (item != null)
                throw new StoreException("Найдено больше элементов битфилда, чем было заявлено", null);

            // Moves the stream's current node from the last item back to the items node's parent.
            st.Node = itemc.Parent;
        }
    }
}
