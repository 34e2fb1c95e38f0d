/*
 * Represents one named member of a struct. It wraps the member's type, keeps a union id read from
 * attributes, and passes validation, size queries and every serialize or deserialize call on to
 * that type. It creates no instance itself; StructInstance builds each child from the member's
 * type. The type is resolved in init, where an inline struct definition is first compiled and
 * registered as its own type. In load the type is restored from the stored node name.
 */
using System;
using Tormeno.UDDB.Libs;

namespace Tormeno.UDDB
{
    public class StructItem : SimpleType
    {
        /// <summary>
        /// Null until init, load, copyFrom or the Type setter fills it. The size properties report
        /// 1 while it is null.
        /// </summary>
        private Type type = null;

        #region construct
        public StructItem()
        {
            type = null;
        }

        public StructItem(StructType host)
        {
            type = null;
            Host = host;
        }

        public StructItem(Type t, String name)
        {
            type = t;
            Name = name;
        }
        #endregion

        #region sign
        public int UnionItemID { get; private set; }    // для элементов uniona
        #endregion


        #region compile

        public StructType Host { get; private set; }    // используется для привязки анонимных типов к структуре

        public override bool Equals(Type t)
        {
            StructItem si = t as StructItem;
            if(si == null) return false;
            // Members are equal when their types are equal under safeEquals and the base
            // comparison holds.
            if(!safeEquals(type, si.type)) return false;
            return base.Equals(t);
        }

        public override int GetHashCode()
        {
 	        return base.GetHashCode();
        }

        /// <summary>
        /// Returns null: the value of a member comes from an instance of its type.
        /// </summary>
        public override Instance instantiate()
        {
            return null;
        }

        public override MetaType MetaType
        {
            get { return MetaType.StructItem; }
        }

        public override void die()
        {
            type = null;
            base.die();
        }

        #region clone
        public override Type clone(Interface new_parent)
        {
            StructItem t = new StructItem();
            t.Parent = new_parent;
            t.copyFrom(this);
            return t;
        }

        public override void copyFrom(Type base_type)
        {
            StructItem b = (StructItem)base_type;
            base.copyFrom(b);
            UnionItemID = b.UnionItemID;

            // The member type is imported through the new parent's TypeManager. Parent must
            // therefore already be set and be an Interface, as clone ensures before calling this.
            type = ((Interface)Parent).TypeManager.import(b.type);
        }
        #endregion


        public override bool init(Typedef st, TypeManager tm)
        {
            base.init(st, tm);
            // Read after base.init, which fills Attr.
            UnionItemID = AttributeHelper.loadUnionItemID(Attr);
            if (st.max != null)
            {
                Type.error(this, st.src_line, "Параметр 'max' для типа 'struct item' не имеет смысла.");
            }

            if (st.min != null)
            {
                Type.error(this, st.src_line, "Параметр 'min' для типа 'struct item' не имеет смысла.");
            }

            if (st.def != null)
            {
                Type.error(this, st.src_line, "Параметр 'default' для типа 'struct item' не имеет смысла.");
            }

            if (st.string_length != null)
            {
                Type.error(this, st.src_line, "Параметр 'length' для типа 'struct item' не имеет смысла.");
            }

            String name;
            if (st.type == "struct")
            {
                // анонимный тип
                StructType t = new StructType(this.Host);
                // An inline struct is compiled under the host struct, which prefixes its name, and
                // is registered with the TypeManager. st.type is then rewritten to the generated
                // name so that the import below finds it.
                t.init(st, tm);
                st.type = t.Name;
                tm.addType(t);
            }
            // When the import fails it leaves the error text in name, which is reported before
            // returning false.
            type = tm.import(st.type, out name);

            if (type == null)
            {
                Type.error(this, st.src_line, name);
                return false;
            }
            descAndTitleInheritance(type == null ? null : type.Title, type == null ? null : type.Desc);
            // A member without a unit of its own takes its type's unit.
            if (Unit == null)
            {
                Unit = type.Unit;
            }
            CG.serialize_attr = type.CG.serialize_attr;
            return true;
        }

        public override int validate()
        {
            int errors = 0;
            if (Name == null || Name == string.Empty)
            {
                Type.error(this, "Безымянный struct item.");
                ++errors;
            }

            if (type == null)
            {
                Type.error(this, "Неопределенный тип элемента структуры.");
                ++errors;
            }
            else
            {
                // The type's own errors are added here, so a type used by several members is
                // counted once per member.
                errors += type.validate();
            }

            return base.validate() + errors;
        }

        public override int validateAttribute()
        {
            int errors = 0;

            if (type != null)
            {
                errors += type.validateAttribute();
            }
            return errors + base.validateAttribute();
        }
        #endregion


        #region instance create
        public override bool deserialize(Instance inst, BinaryStream st)
        {
            return type.deserialize(inst, st);
        }

        public override bool deserialize(Instance inst, StringStream st)
        {
            return type.deserialize(inst, st);
        }

        public override bool serialize(BinaryStream st, Instance inst)
        {
            return type.serialize(st, inst);
        }

        public override bool serialize(StringStream st, Instance inst)
        {
            return type.serialize(st, inst);
        }

        public override int Bitsize
        {
            get { return type == null ? 1 : type.Bitsize; }
        }

        public override int Bytesize
        {
            get { return type == null ? 1 : type.Bytesize; }
        }
        #endregion


        #region import/export
        public override void save(XWriteStream st)
        {
            // The node is named after the member type; load resolves that name back from
            // st.Node.Name.
            st.open(type.Name);
            base.save(st);
            st.close();
        }

        public override void load(XReadStream st)
        {
            base.load(st);
            UnionItemID = AttributeHelper.loadUnionItemID(Attr);

            // quick_resolve runs with Parent temporarily switched to the owning struct's parent,
            // and Parent is restored afterwards.
            Object p = Parent;
            Parent = Parent.Parent;
            type = quick_resolve(st.Node.Name);
            Parent = p;
        }
        #endregion

        public override string ToString()
        {
            return Name + " - struct item with type " + (type == null ? "null" : type.Name);
        }

        public Type Type
        {
            get { return type; }
            set { type = value; }
        }
    }
}
