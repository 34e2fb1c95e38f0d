/*
 * Models enumerations: named integer items, an enum type built on an integer storage type, and a
 * runtime value that points to one item. EnumType.init builds its item list from a Typedef, taking
 * items inherited from a parent enum first, then its own items numbered by a shared auto-increment
 * counter. It also picks the default item and binds the integer storage type. validate checks
 * value ranges and duplicates, and save and load keep the same field order for the binary store.
 * EnumInstance keeps a reference to one EnumItem of its type and maps integers, reals and strings
 * onto items by linear search, falling back to the type's default when nothing matches. Binary
 * form is the storage integer's form, while the text form writes item names.
 */
using System;
using System.Collections.Generic;
using Tormeno.UDDB.Libs;

namespace Tormeno.UDDB
{
    public class EnumItem : Object
    {
        /// <summary>
        /// The integer this item stands for; in EnumType.validate it must fit the enum's storage
        /// type and be unique within the enum.
        /// </summary>
        private long value;

        public EnumItem()
        {
            value = 0;
        }


        /// <summary>
        /// Both value and name must match, so renaming an item makes it unequal just as changing
        /// its value does.
        /// </summary>
        public override bool Equals(object obj)
        {
            EnumItem other = obj as EnumItem;
            if(other == null) {
                return false;
            }
            
            if(other.value != value) {
                return false;
            }
           
            // чтобы было тоже самое, как если имя сравнивать - одна и та же логика получается при переименовании
            if(other.Name != Name) {
                return false;
            }
            
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override MetaType MetaType
        {
            get { return MetaType.EnumItem; }
        }

        /// <summary>
        /// auto_value is shared by all items of one enum: an explicit value moves the counter to
        /// value + 1, and an item without a value takes the counter and then increments it. Items
        /// A, B=10, C get 0, 10, 11.
        /// </summary>
        public bool init(Typedef st, ref long auto_value)
        {
            Name = st.name;
            Title = st.title;
            Desc = st.desc;
            Attr.copyFrom(st.attr);

            if(st.value != null) {
                // A non-integer value is reported and returns false; in that case neither value
                // nor the counter is changed.
                if(!long.TryParse(st.value, out value)) {
                    Ouroboros.Instance.error("Ошибка в строке " + st.src_line + ". Параметр 'value' для типа enum_item должен быть целым числом.");
                    return(false);
                } else {
                    auto_value = value + 1;
                }
            } else {
                value = auto_value++;
            }

            // The size and range settings below are only reported and do not make init fail.
            if(st.max != null) {
                Ouroboros.Instance.error("Параметр 'max' для типа 'enum item' не имеет смысла.");
            }

            if(st.min != null) {
                Ouroboros.Instance.error("Параметр 'min' для типа 'enum item' не имеет смысла.");
            }

            if(st.def != null) {
                Ouroboros.Instance.error("Параметр 'default' для типа 'enum item' не имеет смысла.");
            }

            if(st.unit != null) {
                Ouroboros.Instance.error("Параметр 'unit' для типа 'enum item' не имеет смысла.");
            }

            if(st.string_length != null) {
                Ouroboros.Instance.error("Параметр 'length' для типа 'enum item' не имеет смысла.");
            }

            return(true);
        }

        public EnumItem clone()
        {
            EnumItem e = new EnumItem();
            // Names of enumeration items are stay unique per-enum.
            e.value = this.value;
            e.copyFrom(this);

            return(e);
        }

        public override int validate()
        {
            return(base.validate());
        }

        public override string ToString()
        {
            // Prints as "Name:Value", for example "Red:2".
            return(Name + ":" + Value);
        }

        //
        // Save/load.
        //
        public override void save(XWriteStream st)
        {
            // The node is opened with the iEnumItem tag only; the value follows the base fields as
            // a long, and load pops it in the same position.
            st.open((int)eBinaryTags.iEnumItem);
            base.save(st);

            StreamStuff.push(st.Node.Data, value);

            st.close();
        }

        public override void load(XReadStream st)
        {
            base.load(st);

            value = StreamStuff.pop_long(st.Node.Data);
        }

        /// <summary>
        /// Значение элемента перечисления.
        /// </summary>
        public long Value
        {
            get { return(value); }
            set { this.value = value; }
        }
    }

    public class EnumType : SimpleType
    {
        /// <summary>
        /// Список элементов перечисления.
        /// </summary>
        private List<EnumItem> variants;
        /// <summary>
        /// Базовый встроенный тип, который является фундаментом для
        /// перечисления, и обычно определяет допустимый диапазон значений.
        /// </summary>
        private IntegerType type;
        /// <summary>
        /// Перечисление по умолчанию.
        /// </summary>
        private EnumItem def;
        /// <summary>
        /// Тип данных от которого унаследован наш тип.
        /// null если наш тип не ялвяется наследником.
        /// </summary>
        private EnumType base_type;

        /// <summary>
        /// The item list exists from construction; everything else stays null until init, copyFrom
        /// or load.
        /// </summary>
        public EnumType()
        {
            variants = new List<EnumItem>();
        }
        
        public override bool Equals(Type t)
        {
            EnumType other = t as EnumType;
            if(other == null) {
                return false;
            }
            
            // The storage type and parent enum are compared before the items; the default item is
            // not compared.
            if(!Type.safeEquals(this.type, other.type)) {
                return false;
            }
            
            if(!Type.safeEquals(this.BaseType, other.BaseType)) {
                return false;
            }
            
            
            // Counts are checked first so the pairwise loop can index both lists safely.
            if(this.variants.Count != other.variants.Count) {
                return false;
            }
            // они должны быть все равны по порядку, так как тогда и компилированию будет без разницы
            for(int i = 0; i < variants.Count; i++) {
                if(!variants[i].Equals(other.variants[i])) {
                    return false;
                }
            }
            
            return base.Equals(t);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override Instance instantiate()
        {
            // A new instance starts at this type's Default item.
            return new EnumInstance(this);
        }

        public override MetaType MetaType
        {
            get { return MetaType.Enum; }
        }

        /// <summary>
        /// Drops all references and empties the item list before base teardown.
        /// </summary>
        public override void die()
        {
            type = null;
            def = null;
            base_type = null;
            variants.Clear();

            base.die();
        }

        public override bool init(Typedef st, TypeManager tm)
        {
            base.init(st, tm);

            // Every return below calls closeCompoundType first, so the open and close calls stay
            // paired on each exit path.
            Analyzer.Collector.openCompoundType(this);

            convAttr2Flags();

            def = null;
            long auto_value = 0;

            if(!string.IsNullOrEmpty(st.parent)) {
                string message;
                // The parent must resolve and must be an enum; otherwise init reports the problem
                // and fails.
                Type aux = tm.resolve(st.parent, out message);
                if(aux == null) {
                    error(this, st.src_line, message);
                    Analyzer.Collector.closeCompoundType();
                    return(false);
                }
                base_type = aux as EnumType;
                if(base_type == null) {
                    error(this, st.src_line, "Наследование возможно только от типа перечисления (enum).");
                    Analyzer.Collector.closeCompoundType();
                    return(false);
                }
                // The parent is then taken through importSuperType, and the items are copied from
                // the returned enum.
                base_type = tm.importSuperType(base_type) as EnumType;

                // Транзитивно импортируем элементы базового типа.
                for(int i = 0; i < base_type.VariantCount; i++) {
                    EnumItem ii = base_type.getVariant(i);
                    // Parent items are added as the same objects, not clones. The counter moves
                    // past the largest inherited value, so parent values 0, 1, 5 make the next own
                    // item 6.
                    addVariant(ii);
                    if(ii.Value >= auto_value) {
                        auto_value = ii.Value + 1;
                    }
                }
                // И дефлтовый тоже.
                def = base_type.def;
                // Наследуем аттрибуты.
                copyAllInheretedFlags(base_type);
            }

            if(st.max != null) {
                error(this, st.src_line, "Параметр 'max' для типа 'enum' не имеет смысла.");
            }

            if(st.min != null) {
                error(this, st.src_line, "Параметр 'min' для типа 'enum' не имеет смысла.");
            }

            if(st.string_length != null) {
                error(this, st.src_line, "Параметр 'length' для типа 'enum' не имеет смысла.");
            }

            // The own items are appended after any inherited ones and continue the same counter;
            // the item is added whether or not its init succeeded.
            if(st.items != null) {
                foreach(Typedef item in st.items) {
                    EnumItem st_item = new EnumItem();
                    st_item.init(item, ref auto_value);
                    addVariant(st_item);
                }
            }

            if(st.def != null) {
                // An explicit default replaces the inherited one and is looked up by name among
                // all items, inherited ones included. When no name matches, the problem is
                // reported, def stays null and init still succeeds.
                def = null;
                foreach(EnumItem ei in variants) {
                    if(ei.Name == st.def) {
                        def = ei;
                        break;
                    }
                }

                if(def == null) {
                    error(this, st.src_line, "Параметр 'default' задан неверно.");
                }
            }

            // Только если это не наследуемый тип typedef тип.
            if(!st.isTypedef) {
                // Проверяем и разрешаем используемый тип.
                string message;
                // The storage type has to be an integer type; its serialization attribute is then
                // copied, and the unit falls back first to the parent enum's unit and then to the
                // integer type's unit.
                Type aux = tm.import(st.type, out message);
                if(aux == null) {
                    error(this, st.src_line, message);
                    Analyzer.Collector.closeCompoundType();
                    return(false);
                }
                type = aux as IntegerType;
                if(type == null) {
                    error(this, st.src_line, "Встроенный тип перечисления должен быть типа integer");
                    Analyzer.Collector.closeCompoundType();
                    return(false);
                }

                // Ни каких правил сериализации и т.д. мы задать для себя не можем - такие же,
                // как у базового типа
                CG.serialize_attr = type.CG.serialize_attr;

                descAndTitleInheritance(base_type == null ? null : base_type.Title, base_type == null ? null : base_type.Desc);
                if(string.IsNullOrEmpty(Unit)) {
                    Unit = (base_type == null ? type.Unit : base_type.Unit);
                }
            }

            Analyzer.Collector.closeCompoundType();

            return(true);
        }

        public override int validate()
        {
            int errors = 0;
            Analyzer.Collector.openCompoundType(this);

            // Both null and empty names count as unnamed.
            if(Name == null || Name == string.Empty) {
                error(this, "Безымянное перечисление.");
                errors++;
            }

            if(type == null) {
                error(this, "Некорректный встроенный тип перечисления.");
                errors++;
            }

            if(base_type != null) {
                // An inheriting enum must use the same storage type as its parent.
                if(!base_type.Type.Equals(type)) {
                    error(this, "Встроенные типы перечислений при наследовании должны быть эквивалентны.");
                    errors++;
                }

                // Проверяем также, что у перечислений не
                // определены одновременно умолчания.
                if(def != null && base_type.def != null) {
                    // Two defaults are only a conflict when their values differ; the same value on
                    // both sides is accepted.
                    if(def.Value != base_type.def.Value) {
                        error(this, "Наследуемое перечисление уже имеет вариант по умолчанию.");
                        errors++;
                    }
                }
            }

            // Каждый элемент перечисления должен входить в допустимый
            // диапазон встроенного типа.
            for(int i = 0; i < VariantCount; i++) {
                // Range checks are skipped when the storage type is unbound, which is already
                // counted as an error above.
                long iv = variants[i].Value;
                if(type != null) {
                    if(iv > type.MaxValue) {
                        error(this, "Значение элемента перечисления '" + variants[i].Name + "' больше максимального значения для базового типа.");
                        errors++;
                    }
                    if(iv < type.MinValue) {
                        error(this, "Значение элемента перечисления '" + variants[i].Name + "' меньше минимального значения для базового типа.");
                        errors++;
                    }
                }

                // Each pair i < j is tested once, so two items sharing value 1 add one error, and
                // two items sharing a name add another.
                for(int j = i + 1; j < VariantCount; j++) {
                    // Не должно быть одинаковых значений и имён элементов.
                    if(iv == variants[j].Value) {
                        error(this, "Элементы перечисления '" + variants[i].Name + "' и '" + variants[j].Name + "' имеют одинаковые значения.");
                        errors++;
                    }
                    if(variants[i].Name == variants[j].Name) {
                        error(this, "Элемент перечисления c именем '" + variants[i].Name + "' встречается более одного раза.");
                        errors++;
                    }
                }
            }

            // The total is worked out before closeCompoundType so the base checks run inside the
            // open compound type.
            int result = base.validate() + errors;
            Analyzer.Collector.closeCompoundType();
            return(result);
        }

        public override int validateAttribute()
        {
            int errors = 0;
            // Еще нужно проверить нет ли параметров у элементов перечислении, противоречащих основному типу
            foreach(EnumItem ei in variants) {
                // Each item's attribute errors are added to those of the type itself.
                errors += ei.validateAttribute();
            }

            return(errors + base.validateAttribute());
        }

        public override Type clone(Interface new_parent)
        {
            EnumType cln = new EnumType();
            // Parent is set before copyFrom because copyFrom reads Parent as an Interface to reach
            // its TypeManager.
            cln.Parent = new_parent;
            cln.copyFrom(this);
            return(cln);
        }

        public override void copyFrom(Type src_type)
        {
            EnumType src = (EnumType)src_type;
            Interface iface = (Interface)Parent;

            base.copyFrom(src);
            // The storage type is imported into the new parent's TypeManager rather than shared
            // with the source.
            type = (IntegerType)iface.TypeManager.import(src.type);

            // copy the enum item list
            variants.Clear();
            foreach(EnumItem ei in src.variants) {
                // Items are cloned so the two enums do not share item objects.
                addVariant(ei.clone());
            }

            def = null;

            if(src.def != null) {
                // The default is matched by name among the cloned items so it points into this
                // enum's own list; with no source default, the first item becomes an explicit
                // default.
                foreach(EnumItem ei in variants) {
                    if(ei.Name == src.def.Name) {
                        def = ei;
                        break;
                    }
                }
            } else if(variants.Count > 0) {
                def = variants[0];
            }

            // Резолвим базовый тип.
            base_type = iface.TypeManager.importSuperType(src.base_type) as EnumType;
        }

        public override IEnumerable<Type> Dependeces
        {
            get {
                // The parent enum is yielded first when there is one; the storage type is always
                // yielded, even when unbound.
                if(BaseType != null) {
                    yield return BaseType;
                }
                yield return type;
            }
        }

        public override bool deserialize(Instance inst, BinaryStream st)
        {
            // Восстанавливаем целочисленное значение на базе встроенного типа.
            return(type.deserialize(inst, st));
        }

        public override bool deserialize(Instance inst, StringStream st)
        {
            // Восстанавливаем целочисленное значение или строку для перечислимого типа.
            string text;
            // A quoted string or bare word is assigned as a name and a digit token as an integer.
            // On an EnumInstance either one falls back to the default when no item matches. Any
            // other token fails.
            switch(st.pop_token(out text)) {
            case StringStream.Token.String:
            case StringStream.Token.Token:
                inst.String = text;
                break;
            case StringStream.Token.IntegerDigit:
                inst.Integer = long.Parse(text);
                break;
            default:
                return(false);
            }

            return(true);
        }

        public override bool serialize(BinaryStream st, Instance inst)
        {
            // Сериализуем целочисленное значение.
            return(type.serialize(st, inst));
        }

        public override bool serialize(StringStream st, Instance inst)
        {
            // Сериализуем строку или целочисленное значение.
            st.push(inst.String);
            return(true);
        }

        /// <summary>
        /// Перечисление, установленное по умолчанию.
        /// </summary>
        public EnumItem Default
        {
            // Without an explicit default the first item acts as the default; with no items the
            // result is null.
            get {
                if(def == null) {
                    if(variants.Count > 0) {
                        return(variants[0]);
                    }
                    return(null);
                }
                return(def);
            }
            set {
                def = value;
            }
        }

        public override int Bytesize
        {
            get {
                // Size follows the storage type, or is 1 byte while that type is unbound.
                if(type != null) {
                    return(type.Bytesize);
                }
                return(1);
            }
        }
        public override int Bitsize
        {
            get {
                // Eight bits per byte, so a 4-byte storage type gives 32.
                return(Bytesize << 3);
            }
        }

        protected override bool overriding(Type ovr)
        {
            EnumType enm = (EnumType)ovr;
            // The override's items fully replace the current ones, as clones, before the base
            // override runs.
            variants.Clear();
            foreach(EnumItem iem in enm.variants) {
                addVariant(iem.clone());
            }

            return(base.overriding(ovr));
        }

        public void addVariant(EnumItem it)
        {
            // No duplicate check is made here; validate reports repeated names and values.
            variants.Add(it);
        }

        /// <summary>
        /// Получить элемент перечисления по имени.
        /// </summary>
        /// <param name="name">Имя элемента перечисления.</param>
        /// <returns></returns>
        public EnumItem getVariant(string name)
        {
            // Returns the first item with an exact name match, or null when none matches.
            foreach(EnumItem iem in variants) {
                if(iem.Name == name) {
                    return(iem);
                }
            }

            return(null);
        }
        
        /// <summary>
        /// Получить элемент перечисления по порядковому номеру.
        /// </summary>
        /// <param name="inx">Порядковый номер.</param>
        /// <returns></returns>
        public EnumItem getVariant(int inx)
        {
            // An index outside 0..VariantCount-1 throws ArgumentOutOfRangeException from List.
            return(variants[inx]);
        }

        /// <summary>
        /// Получить количество элементов перечисления.
        /// </summary>
        public int VariantCount
        {
            get { return variants.Count; }
        }

        /// <summary>
        /// Get the referece to the type,
        /// which represent the enumeration.
        ///
        /// Ссылка на отражение встроенного типа,
        /// который определяет перечисление.
        /// </summary>
        public Type Type
        {
            get { return type; }
        }

        /// <summary>
        /// Ссылка на базовый тип перечисления.
        /// </summary>
        public override Type BaseType
        {
            get { return base_type; }
        }

        public override bool isAllDependencesPresent(Dictionary<string, Type> type_pool)
        {
            // Presence is checked by key in the pool, using the parent enum's Name and the storage
            // type's Name.
            if(base_type != null && !type_pool.ContainsKey(base_type.Name)) {
                return(false);
            }
            return(type_pool.ContainsKey(type.Name));
        }

        //
        // Save/load
        //
        public override void save(XWriteStream st)
        {
            // Layout after the base fields: storage type name, parent FullName or empty, default
            // item name or empty, then an "items" node whose tag holds the count and whose
            // children are the items. The Default property is used, so an enum without an explicit
            // default saves its first item as default.
            st.open((int)eBinaryTags.iEnum);
            base.save(st);
            // Ссылка на имя встроенного типа перечисления.
            StreamStuff.push(st.Node.Data, type.Name);
            // Ссылка на базовый тип
            StreamStuff.push(st.Node.Data, (base_type == null ? string.Empty : base_type.FullName));
            // Ссылка на перечисление по умолчанию.
            StreamStuff.push(st.Node.Data, (Default == null ? string.Empty : Default.Name));

            // Элементы перечисления.
            st.open("items", variants.Count);
            foreach(EnumItem iem in variants) {
                iem.save(st);
            }
            st.close();

            st.close();
        }

        public override void load(XReadStream st)
        {
            base.load(st);

            // Ссылка на имя встроенного типа перечисления.
            type = quick_resolve(StreamStuff.pop_string(st.Node.Data)) as IntegerType;
            string base_type_name = StreamStuff.pop_string(st.Node.Data);
            if(base_type_name.Length == 0) {
                base_type = null;
            } else {
                // The parent enum is assigned in the callback passed to later_resolve rather than
                // here, so base_type may stay null until that callback runs.
                later_resolve(base_type_name, delegate(Type t) {
                    base_type = (EnumType)t;
                });
            }

            // Ссылка на перечисление по умолчанию.
            string def_name = StreamStuff.pop_string(st.Node.Data);

            // Элементы перечисления.
            IXNode number = st.open("items");
            if(number == null) {
                throw new StoreException("Отсутствует список элементов перечисления", null);
            }
            // The items node's tag holds the saved count, and the child list must match it
            // exactly; load throws when there are fewer or more children.
            int vars = number.Tag;
            IXNode node_iter = number.Child;
            for(int i = 0; i < vars; i++) {
                if(node_iter == null) {
                    throw new StoreException("Найдено меньше элементов перечисления, чем было заявлено", null);
                }
                EnumItem item = new EnumItem();
                item.Parent = this;
                // The stream's current node is moved to each child so item.load reads that item's
                // data.
                st.Node = node_iter;
                item.load(st);
                addVariant(item);

                node_iter = node_iter.Next;
            }
            if(node_iter != null) {
                throw new StoreException("Найдено больше элементов перечисления, чем было заявлено", null);
            }
            // The default is looked up only after all items are loaded; an unknown name throws.
            if(def_name != string.Empty) {
                def = getVariant(def_name);
                if(def == null) {
                    throw new StoreException("Странное имя элемента по умолчанию для enum", null);
                }
            }

            // The stream is put back on the enum's own node after the walk through the items.
            st.Node = number.Parent;
        }

        public override string ToString()
        {
            return(Name + " - " + "enum with " + VariantCount + " items ID:" + ID);
        }
    } // enum

    public class EnumInstance : Instance
    {
        /// <summary>
        /// value is always one of type's items, or null when the type has no items.
        /// </summary>
        private EnumType type;
        private EnumItem value;

        public EnumInstance(EnumType t) : base(t)
        {
            type = t;
            // Every new instance starts at the type's default item.
            resetToDefault();
        }

        public override Type Type
        {
            get { return type; }
        }

        //
        // Перечисление требует переопределения целых, вещественных значений и строк.
        //
        public override long Integer
        {
            get { return(value.Value); }
            set {
                // Searches the items for a matching value; with items A=0 and B=5, setting 5
                // selects B and setting 3 falls back to the default.
                for(int i = 0; i < type.VariantCount; i++) {
                    if(type.getVariant(i).Value == value) {
                        this.value = type.getVariant(i);
                        return;
                    }
                }
                resetToDefault();
            }
        }

        public override double Real
        {
            get { return((double)value.Value); }
            // The double is cast to long, which truncates toward zero, so 5.9 becomes 5 and
            // selects B in the example above.
            set { Integer = (long)value; }
        }

        public override String String
        {
            get { return(value.Name); }
            set {
                // Установка значения перечисления по имени.
                if(!tryParse(value)) {
                    resetToDefault();
                }
            }
        }

        public override bool tryParse(string val)
        {
            long v;
            // Text that parses as a long is matched only by value and never falls through to name
            // matching, so "7" fails when no item has value 7.
            if(Int64.TryParse(val, out v)) {
                for(int i = 0; i < type.VariantCount; i++) {
                    if(type.getVariant(i).Value == v) {
                        value = type.getVariant(i);
                        return true;
                    }
                }
                return false;
            }
            for(int i = 0; i < type.VariantCount; i++) {
                // Other text is matched by exact, case-sensitive name. On failure the current
                // value is left unchanged and the caller decides whether to reset.
                if(type.getVariant(i).Name == val) {
                    value = type.getVariant(i);
                    return true;
                }
            }
            return false;
        }
        
        public override void resetToDefault()
        {
            value = type.Default;
        }

        public override Instance this[int inx]
        {
            // An enum value is scalar, so both indexers return null and ItemCount is 0.
            get { return(null); }
        }

        public override Instance this[string item_name]
        {
            get { return(null); }
        }

        public override int ItemCount
        {
            get { return(0); }
            set { throw new Exception("The method or operation is not implemented."); }
        }

        public override bool deserialize(StringStream st)
        {
            // All four converters hand the instance to its EnumType, which holds the text and
            // binary rules.
            return(type.deserialize(this, st));
        }

        public override bool deserialize(BinaryStream st)
        {
            return(type.deserialize(this, st));
        }

        public override bool serialize(StringStream st)
        {
            return(type.serialize(st, this));
        }

        public override bool serialize(BinaryStream st)
        {
            return(type.serialize(st, this));
        }

        public override Object ItemObject
        {
            set { 
                // The setter forwards to the base, while the getter returns the currently selected
                // EnumItem.
                base.ItemObject = value;
            }
            get {
                return value;
            }
        }

        // Пример экземпляра приведён в описании базового класса - Instance.
        public override bool _offset_walker(iOffsetExtractor builder, Stack<int> index)
        {
            // An enum value takes a fixed block of the storage type's byte size, so the walk
            // always succeeds.
            builder.const_offset(type.Bytesize);
            return(true);
        }
    }
} // namespace Tormeno.UDDB
