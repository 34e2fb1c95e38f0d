/*
 * Defines a struct or union type as an ordered list of uniquely named StructItem members, which
 * may be preceded by the members of a base struct. init builds the type from a parsed Typedef and
 * keeps it open in the analyzer's collector while its members compile. validate checks the members
 * and, for unions, their ids. clone, copyFrom and overriding rebuild the member list under a
 * parent Interface, and save and load persist the base name and the members. Values are
 * StructInstance or UnionInstance objects, which do their own encoding; the type-level serialize
 * and deserialize methods throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tormeno.UDDB.Libs;

namespace Tormeno.UDDB
{
    public class StructType : Type
    {
        /// <summary>
        /// Order matters: it fixes the child order of instances, the binary layout, the member-wise
        /// Equals and the offset walk.
        /// </summary>
        protected List<StructItem> items;       // имена не должны повторяться
        /// <summary>
        /// Null when there is no parent struct. save writes its FullName and load binds it
        /// afterwards.
        /// </summary>
        private StructType base_type = null;


        public StructType()
        {
            items = new List<StructItem>();
            IsUnion = false;
        }

        public StructType(StructType lexical_parent) :
            this()
        {
            // Set for inline structs declared inside another struct; init then prefixes the name
            // with the scope's name.
            LexicalScope = lexical_parent;
        }

        #region compile
        public bool IsUnion { get; private set; }
        public StructType LexicalScope { get; private set; }

        public override bool Equals(Type t)
        {
            StructType struct_t = t as StructType;
            if (struct_t == null) return false;
            // Structs are equal only when they have the same member count, equal base types,
            // pairwise equal members in the same order, and pass the base comparison.
            if (items.Count != struct_t.items.Count) return false;
            if (!safeEquals(BaseType, struct_t.BaseType)) return false;

            for (int i = 0; i < items.Count; ++i)
            {
                if (!items[i].Equals(struct_t.items[i])) return false;
            }
            return base.Equals(t);
        }

        public override int GetHashCode()
        {
 	        return base.GetHashCode();
        }

        public override void die()
        {
            // Each member is released before the list is cleared.
            foreach (var it in items)
            {
                it.die();
            }
            items.Clear();
            base_type = null;
            base.die();
        }

        public override Instance instantiate()
        {
            // The union flag from the attributes picks the instance class.
            return IsUnion ? (Instance)new UnionInstance(this) : (Instance)new StructInstance(this);
        }

        public override MetaType MetaType
        {
            get { return IsUnion ? MetaType.Union : MetaType.Struct; }
        }

        public override bool init(Typedef st, TypeManager tm)
        {
            base.init(st, tm);
            // Every open must be matched by closeCompoundType, including on the early returns
            // below for a bad parent.
            Analyzer.Collector.openCompoundType(this);
            IsUnion = AttributeHelper.isUnion(Attr);
            if (LexicalScope != null)
            {
                // A scope named Packet and a name of hdr give Packet_hdr. A scope that was itself
                // nested already carries its prefix, which gives names such as A_B_C.
                Name = LexicalScope.Name + "_" + Name;
            }
            convAttr2Flags();

            // Inheritance: the parent must resolve and be a struct. Its members are copied in as
            // new items with imported types before any member of this struct. Base members
            // therefore come first, and an own member that reuses a base name is rejected as a
            // duplicate.
            if (!string.IsNullOrEmpty(st.parent))
            {
                string error;
                Type type_t = tm.resolve(st.parent, out error);
                if (type_t == null)
                {
                    Type.error(this, st.src_line, error);
                    Analyzer.Collector.closeCompoundType();
                    return false;
                }
                base_type = type_t as StructType;
                if (base_type == null)
                {
                    Type.error(this, st.src_line, "Наследование возможно только от типа struct.");
                    Analyzer.Collector.closeCompoundType();
                    return false;
                }
                // From here on the base type is the copy imported into this TypeManager.
                base_type = tm.importSuperType(base_type) as StructType;

                for (int i = 0; i < base_type.ItemCount; ++i)
                {
                    StructItem it = base_type[i];
                    addItem(new StructItem(tm.import(it.Type), it.Name));
                }
                copyAllInheretedFlags(base_type);
            }

            if (st.max != null)
            {
                Type.error(this, st.src_line, "Параметр 'max' для типа 'struct' не имеет смысла.");
            }

            if (st.min != null)
            {
                Type.error(this, st.src_line, "Параметр 'min' для типа 'struct' не имеет смысла.");
            }

            if (st.def != null)
            {
                Type.error(this, st.src_line, "Параметр 'default' для типа 'struct' не имеет смысла.");
            }

            if (st.unit != null)
            {
                Type.error(this, st.src_line, "Параметр 'unit' для типа 'struct' не имеет смысла.");
            }

            if (st.string_length != null)
            {
                Type.error(this, st.src_line, "Параметр 'length' для типа 'struct' не имеет смысла.");
            }

            if (st.items != null)
            {
                foreach (Typedef it in st.items)
                {
                    StructItem item = new StructItem(this);
                    item.init(it, tm);
                    // A duplicate name is reported and marked as a load error, but the item is
                    // dropped and init still returns true.
                    if (!addItem(item))
                    {
                        Type.error(this, st.src_line, "Элемент структуры c именем '" + item.Name + "' встречается более одного раза.");
                        Ouroboros.Instance.db_load_error_detected();
                    }
                }
            }
            // Title and description fall back to the base struct's, or to none when there is no
            // base.
            descAndTitleInheritance(base_type == null ? null : base_type.Title, base_type == null ? null : base_type.Desc);
            Analyzer.Collector.closeCompoundType();

            return true;
        }

        public override int validate()
        {
            int errors = 0;
            Analyzer.Collector.openCompoundType(this);
            #region name
            if (Name == null || Name == string.Empty)
            {
                Type.error(this, "Безымянная структура.");
                ++errors;
            }
            #endregion
            #region items
            foreach (var it in items)
            {
                // Member errors, which include each member type's own errors, are summed with the
                // base checks.
                errors += it.validate();
            }
            #endregion
            errors += base.validate();

            #region union
            if (IsUnion)
            {
                errors += validateUnionItem();
            }
            #endregion
            Analyzer.Collector.closeCompoundType();
            return errors;
        }

        public override int validateAttribute()
        {
            int errors = 0;
            foreach (var it in items)
            {
                errors += it.validateAttribute();
            }
            return errors + base.validateAttribute();
        }

        private int validateUnionItem()
        {
            int errors = 0;
            // One counter for each allowed id from 0 to 255. A negative id is reported as missing
            // and one above 255 as invalid. Every repeat of an id after the first is an error, so
            // ids 3, 3, 3 give two errors.
            byte[] id_count = new byte[256];

            foreach (var it in items)
            {
                if (it.UnionItemID < 0)
                {
                    Type.error(this, "У элемента uniona '" + Name + "." + it.Name + "' отсутствует обязательный атрибут UnionItemID.");
                    ++errors;
                }
                else if (it.UnionItemID > 255)
                {
                    Type.error(this, "У элемента uniona '" + Name + "." + it.Name + "' указан некорректный идентификатор.");
                    ++errors;
                }
                else
                {
                    ++id_count[it.UnionItemID];
                    if (id_count[it.UnionItemID] > 1)
                    {
                        Type.error(this, "Элемента uniona '" + Name + "." + it.Name + "' имеет неуникальный идентификатор. id:" + it.UnionItemID);
                        ++errors;
                    }
                }
            }
            return errors;
        }
        #endregion

        #region clone
        public override Type clone(Interface new_parent)
        {
            StructType t = new StructType();
            t.Parent = new_parent;
            t.copyFrom(this);
            return t;
        }

        public override void copyFrom(Type src_type)
        {
            StructType s = (StructType)src_type;
            // Parent must already be set to an Interface: the members are cloned under it and the
            // base type is imported through its TypeManager.
            Interface p = (Interface)Parent;

            base.copyFrom(s);

            // The member list is rebuilt from clones, and the result of addItem is not checked
            // here.
            items.Clear();
            foreach (var it in s.items)
            {
                addItem(it.clone(p) as StructItem);
            }

            IsUnion = s.IsUnion;
            base_type = p.TypeManager.importSuperType(s.base_type) as StructType;
        }
        #endregion

        public override int ItemCount
        {
            get { return items.Count; }
        }

        /// <summary>
        /// A linear search that returns null for an unknown name. The int indexer throws on an
        /// out-of-range index, as List does.
        /// </summary>
        public StructItem this[String name]
        {
            get
            {
                foreach (StructItem item in items)
                {
                    if (item.Name == name)
                    {
                        return item;
                    }
                }
                return null;
            }
        }
        public StructItem this[int inx]
        {
            get { return items[inx]; }
        }

        /// <summary>
        /// Элемент будет добавлен только в том случае, если в структуре
        /// элемента с таким именем еще нет
        /// </summary>
        public bool addItem(StructItem v)
        {
            // Callers decide what a duplicate means: init reports it, while copyFrom and load
            // ignore the result.
            if (this[v.Name] != null)
            {
                return false;
            }
            items.Add(v);
            return true;
        }

        #region instance create
        public override int Bytesize
        {
            // The sum of member sizes, for unions as well: members of 4 and 2 bytes give 6. A
            // member with no type counts as 1.
            get
            {
                int count = 0;
                foreach (StructItem it in items)
                {
                    count += it.Bytesize;
                }
                return count;
            }
        }

        public override int Bitsize
        {
            get
            {
                int count = 0;
                foreach (StructItem it in items)
                {
                    count += it.Bitsize;
                }
                return count;
            }
        }

        public override Type BaseType
        {
            get { return base_type; }
        }

        /// <summary>
        /// Replaces every member with a clone of the overriding struct's members under this type's
        /// parent. The clones are added directly, without the duplicate-name check.
        /// </summary>
        protected override bool overriding(Type ovr)
        {
            StructType t =(StructType)ovr;
            Interface p = (Interface)Parent;
            items.Clear();
            for (int i = 0; i < t.ItemCount; ++i)
            {
                items.Add(t[i].clone(p) as StructItem);
            }
            return base.overriding(ovr);
        }

        public override IEnumerable<Type> Dependeces
        {
            get
            {
                // The base struct is yielded first, then each member's type in member order.
                if (BaseType != null)
                {
                    yield return BaseType;
                }
                for (int i = 0; i < items.Count; ++i)
                {
                    yield return items[i].Type;
                }
            }
        }

        public override bool deserialize(Instance inst, BinaryStream st)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override bool deserialize(Instance inst, StringStream st)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override bool serialize(BinaryStream st, Instance inst)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override bool serialize(StringStream st, Instance inst)
        {
            throw new Exception("The method or operation is not implemented.");
        }
        #endregion

        public override string ToString()
        {
            return Name + " - struct with " + ItemCount + " item ID:" + ID;
        }

        public override bool isAllDependencesPresent(Dictionary<string, Type> type_pool)
        {
            // Checked by name only: the base struct and every member type must already be keys in
            // type_pool.
            if (base_type != null)
            {
                if (!type_pool.ContainsKey(base_type.Name))
                {
                    return false;
                }
            }
            foreach (StructItem it in items)
            {
                if (!type_pool.ContainsKey(it.Type.Name))
                {
                    return false;
                }
            }
            return true;
        }
        #region import/export
        public override void save(XWriteStream st)
        {
            // Written in this order: the base fields, the base FullName or an empty string, then
            // an items node tagged with the member count that holds one node per member. load
            // reads them back in the same order.
            st.open((byte)MetaType.Struct);
            base.save(st);
            st.Node.Data.push(base_type == null ? string.Empty : base_type.FullName);
            st.open("items", items.Count);
            foreach (var it in items)
            {
                it.save(st);
            }
            st.close();
            // Closes the items node, then the struct node.
            st.close();
        }

        public override void load(XReadStream st)
        {
            base.load(st);
            // The union flag is not stored; it is recomputed from the loaded attributes.
            IsUnion = AttributeHelper.isUnion(Attr);
            string parent = st.Node.Data.pop_string();
            if (parent.Length == 0)
            {
                base_type = null;
            }
            else
            {
                // The base struct is bound through later_resolve, whose callback assigns
                // base_type.
                later_resolve(parent, (t) => { base_type = (StructType)t; });
            }
            IXNode struct_node = st.open("items");
            if (struct_node == null)
            {
                throw new StoreException("Отсутствует список элементов структуры");
            }
            // The count saved with the items node must match the child nodes exactly; fewer or
            // more children throw StoreException.
            int items_count = struct_node.Tag;
            IXNode item = struct_node.Child;
            for (int i = 0; i < items_count; ++i)
            {
                if (item == null)
                {
                    throw new StoreException("Найдено меньше элементов структуры, чем было заявлено");
                }
                StructItem it = new StructItem();
                // Parent is set before loading because StructItem.load resolves its type through
                // Parent.Parent.
                it.Parent = this;
                st.Node = item;
                it.load(st);
                addItem(it);
                item = item.Next;
            }
            if (item != null)
            {
                throw new StoreException("Найдено больше элементов структуры, чем было заявлено");
            }
            // Leaves the reader on the parent of the items node for the caller.
            st.Node = struct_node.Parent;
        }
        #endregion

    }
}
