/*
 * Forms the base of a tree of typed values. Each node knows its parent, its Type and a descriptor
 * object, and subclasses supply scalar access, child lookup by index or name, parsing and
 * serialization. The static create picks the subclass from the type's MetaType and links it to its
 * parent. Dotted paths set values by walking the name indexer down from a node, and copyFrom
 * round-trips another instance through a binary stream. offsetof climbs to the root, records the
 * child index at each level and hands them to the root's walker.
 */
using System;
using System.Collections.Generic;
using Tormeno.UDDB.Libs;

namespace Tormeno.UDDB
{
    public abstract class Instance
    {
        private Instance parent;
        private string name;    // internal instance name
        Object item_type;       // item that describes instance

        #region property
        public Instance Parent
        {
            get { return parent; }
            set { parent = value; }
        }
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        public abstract Type Type { get; }
        public MetaType MetaType
        {
            get { return Type.MetaType; }
        }
        public virtual Object ItemObject
        {
            get { return item_type; }
            set { item_type = value; }
        }
        #endregion

        #region static block
        /// <summary>
        /// Returns null for a MetaType not listed, without setting a parent. Struct types become
        /// StructInstance or UnionInstance according to IsUnion, and Variant is built without the
        /// type.
        /// </summary>
        public static Instance create(Instance parent, Type t)
        {
            Instance inst = null;

            switch (t.MetaType)
            {
                case MetaType.Integer:
                    inst = new IntegerInstance(t as IntegerType);
                    break;
                case MetaType.FixedPoint:
                    inst = new FixedPointInstance(t as FixedPointType);
                    break;
                case MetaType.String:
                    inst = new StringInstance(t as StringType);
                    break;
                case MetaType.Array:
                    inst = new ArrayInstance(t as ArrayType);
                    break;
                case MetaType.Enum:
                    inst = new EnumInstance(t as EnumType);
                    break;
                case MetaType.Bitfield:
                    inst = new BitfieldInstance(t as BitfieldType);
                    break;
                case MetaType.Struct:
                    StructType s = t as StructType;
                    if(!s.IsUnion)
                        inst = new StructInstance(t as StructType);
                    else
                        inst = new UnionInstance(t as StructType);
                    break;
                case MetaType.Variant:
                    inst = new VariantInstance();
                    break;
                default:
                    return null;
            }

            inst.Parent = parent;

            return inst;
        }
        public bool @set(string path, string value)
        {
            return @set(this, path, value);
        }

        /// <summary>
        /// Each dotted segment selects a child by name, and the last node reached parses the value.
        /// For 'a.b' and '5', inst['a']['b'] parses '5'; an empty path parses into inst itself.
        /// </summary>
        public static bool @set(Instance inst, string path, string value)
        {
            if (string.IsNullOrEmpty(path))
            {
                return inst.tryParse(value);
            }

            string[] items = path.Split('.');
            Instance tmp = inst;
            foreach (var item in items)
            {
                // 'array_length' sizes an array that has no items yet and returns at once,
                // ignoring later segments. A non-array, a non-empty array or a non-integer value
                // yields false.
                if (item == "array_length")
                {
                    if (tmp.MetaType == MetaType.Array && tmp.ItemCount == 0)
                    {
                        int val;
                        if (!Int32.TryParse(value, out val))
                            return false;
                        tmp.ItemCount = val;
                    }
                    else
                        return false;
                    return true;
                }

                var inner = tmp[item];
                if (inner == null)
                {
                    // A missing child named 'value' means the value belongs to the current node,
                    // so 'x.value' parses into x.
                    if (item == "value" && tmp.tryParse(value))
                        return true;
                    return false;
                }
                tmp = inner;
            }

            return tmp.tryParse(value);
        }
        #endregion


        #region copy functions
        /// <summary>
        /// Serializes o into a new binary stream and reads that stream into this instance. The
        /// result is deserialize's; the result of o's serialize is not checked.
        /// </summary>
        public bool copyFrom(Instance o)
        {
            BinaryStream st = new BinaryStream();
            o.serialize(st);
            return deserialize(st);
        }
        #endregion

        #region virtual function
        public abstract long Integer { get; set; }
        public abstract double Real { get; set; }
        public abstract string String { get; set; }

        public abstract void resetToDefault();
        public abstract bool tryParse(string val);
        // access to del element
        public abstract Instance this[int inx] { get; }
        public abstract Instance this[string item_name] { get; }
        public abstract int ItemCount { get; set; }
        
        public abstract bool deserialize(BinaryStream st);
        public abstract bool deserialize(StringStream st);
        public abstract bool serialize(BinaryStream st);
        public abstract bool serialize(StringStream st);
        #endregion

        /// <summary>
        /// Children are compared by reference, so each node on the way up must be one of its
        /// parent's indexed items; if not, an exception is thrown.
        /// </summary>
        public bool offsetof(iOffsetExtractor builder)
        {
            Stack<int> index_stack = new Stack<int>(20);

            Instance item = this;
            Instance parent = null;

            // Pushes each node's index within its parent, from this node upward, so the root's
            // child index ends on top: for root, item 2, then item 0, the stack pops 2 and then 0.
            while((parent = item.Parent) != null)
            {
                bool found = false;
                for (int i=0; i<parent.ItemCount; ++i)
                {
                    if (parent[i] == item)
                    {
                        index_stack.Push(i);
                        found = true;
                        break;
                    }
                }
                if (!found)
                    throw new Exception("Instance::offsetof() - Нарушение в структуре дерева инстансов");

                item = parent;
            }

            // item is now the root; its walker consumes the index path and reports offsets to
            // builder.
            return item._offset_walker(builder, index_stack);
        }

        public abstract bool _offset_walker(iOffsetExtractor builder, Stack<int> index);

        #region Type accessor
        public string Title
        {
            // Title and Desc come from the descriptor object passed to the constructor, not from
            // Type.
            get { return item_type.Title; }
        }

        public string Desc
        {
            get { return item_type.Desc; }
        }

        #endregion

        public override string ToString()
        {
            // Names the type as its parent's name and its own name joined by a dot.
            return "instance of type " + this.Type.Parent.Name + "." + this.Type.Name;
        }

        public Instance(Object itemType)
        {
            item_type = itemType;
        }
    }
}
