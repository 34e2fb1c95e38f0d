/*
 * Holds the value of a struct: one child instance per member of its StructType, created up front
 * in member order. Binary encoding writes the children back to back and adds a leading size byte
 * for abstract types. Text encoding has a flat space-separated form and a human form with braces
 * and name:value pairs, and the reader accepts either. The String accessors round-trip through
 * that human form. The offset walker turns a path of child indices into a byte offset by walking
 * the members that come before the target.
 */
using System.Collections.Generic;
using Tormeno.UDDB.Libs;

namespace Tormeno.UDDB
{
    public class StructInstance : Instance
    {
        private StructType type;
        private List<Instance> items;          // не ArrayList из-за производительности оффсетного парсера
                                // (обход через get-аксессор)

        public StructInstance(StructType t) :
            base(t)
        {
            type = t;

            // Children are built in the type's member order, each named and linked to its
            // StructItem. Child i therefore matches member i for lookups, encoding and offset
            // walking.
            items = new List<Instance>(type.ItemCount);

            for (int i = 0; i < type.ItemCount; ++i)
            {
                Instance it = Instance.create(this, type[i].Type);
                it.Name = type[i].Name;
                items.Add(it);
                it.ItemObject = type[i];
            }
        }

        public override Type Type
        {
            get { return type; }
        }

        public override long Integer
        {
            get { throw new System.Exception("The method or operation is not implemented."); }
            set { throw new System.Exception("The method or operation is not implemented."); }
        }

        public override double Real
        {
            get { throw new System.Exception("The method or operation is not implemented."); }
            set { throw new System.Exception("The method or operation is not implemented."); }
        }

        public override string String
        {
            get
            {
                StringStream swriter = new StringStream();
                swriter.HumanMode = true;
                serialize(swriter);
                return swriter.ToString();
            }
            set
            {
                tryParse(value);
            }
        }

        public override bool tryParse(string val)
        {
            StringStream sparser = new StringStream();
            sparser.HumanMode = true;
            sparser.push(val);
            return deserialize(sparser);
        }

        public override void resetToDefault()
        {
            foreach (Instance it in items)
            {
                it.resetToDefault();
            }
        }

        public override Instance this[int inx]
        {
            // An out-of-range index returns null instead of throwing.
            get { return inx >= ItemCount || inx < 0 ? null : items[inx]; }
        }

        public override Instance this[string item_name]
        {
            get
            {
                // A linear search that returns the first child with that name; StructType.addItem
                // keeps member names unique.
                foreach (Instance it in items)
                {
                    if (it.Name == item_name)
                    {
                        return it;
                    }
                }
                return null;
            }
        }

        public override int ItemCount
        {
            get { return items.Count; }
            set {
                throw new System.Exception("The method or operation is not implemented.");
            }
        }

        public override bool deserialize(BinaryStream st)
        {
            bool res = true;
            byte store_size = 0;
            int read_start = 0;
            // Abstract types store a byte holding the size of the fields that follow. After all
            // children are read, the bytes consumed must equal it: a stored 6 with 6 bytes
            // consumed passes. Reading goes on past a failed child, but the result is then false.
            if (type.Flags.contains(Type.TypeFlags.Abstract))
            {
                store_size = st.pop_byte();
                read_start = st.ReadPosition;
            }
            foreach (Instance it in items)
            {
                if (!it.deserialize(st))
                {
                    res = false;
                }
            }
            if (type.Flags.contains(Type.TypeFlags.Abstract))
            {
                if (store_size != (st.ReadPosition - read_start))
                {
                    res = false;
                }
            }
            return res;
        }

        public override bool serialize(BinaryStream st)
        {
            bool res = true;
            int size_ptr = 0;
            if (type.Flags.contains(Type.TypeFlags.Abstract))
            {
                size_ptr = st.WritePosition;
                st.push_byte(0);
            }
            foreach (Instance it in items)
            {
                if (!it.serialize(st))
                {
                    res = false;
                }
            }
            if (type.Flags.contains(Type.TypeFlags.Abstract))
            {
                // Back-patches the placeholder with the number of bytes written after it. A
                // placeholder at 10 with write position 17 gives 17 - 10 - 1 = 6.
                st[size_ptr] = (byte)(st.WritePosition - size_ptr - 1);
            }
            return res;
        }

        public override bool deserialize(StringStream st)
        {
            string token;
            StringStream.Token t = st.pop_token(out token);
            // Without an opening brace the value is read by position: the token is pushed back and
            // each child reads its own value in order.
            if (t != StringStream.Token.StructOpenBracket)
            {
                st.rollback_pop();
                foreach (Instance it in items)
                {
                    if (!it.deserialize(st)) return false;// default fail
                }
                return true;
            }
            // Braced form: name:value pairs in any order, with optional commas, as in {b:2,a:1}.
            // Members that are not named keep their current values. An unknown name, a missing
            // colon, a failed child or any other token ends the read with false.
            while (true)
            {
                t = st.pop_token(out token);
                if (t == StringStream.Token.Token)
                {
                    Instance inst = this[token];
                    if (inst == null) return false; // default fail
                    t = st.pop_token(out token);
                    if (t != StringStream.Token.Colon) return false; // default fail
                    if (!inst.deserialize(st)) return false; // default fail
                    continue;
                }
                if (t == StringStream.Token.Comma) continue;
                if (t == StringStream.Token.StructCloseBracket) return true;
                // default fail
                return false;
            }
        }

        public override bool serialize(StringStream st)
        {
            if (!st.HumanMode)
            {
                // Flat form: each child is followed by a space, the last one included.
                for (int i = 0; i < items.Count; ++i)
                {
                    if (!items[i].serialize(st)) return false;
                    st.push(' ');
                }
                return true;
            }
            st.push('{');
            st.push_formating_char('\n');
            for (int i = 0; i < ItemCount; ++i)
            {
                st.push_formating_char(' ');
                st.push_formating_char(' ');
                st.push(this[i].Name);
                st.push(':');
                this[i].serialize(st);
                // A comma goes after every member except the last.
                if (i != ItemCount-1)
                {
                    st.push(',');
                    st.push_formating_char('\n');
                }
            }
            st.push_formating_char('\n');
            st.push('}');
            return true;
        }

        #region offset parser
        public override bool _offset_walker(iOffsetExtractor builder, System.Collections.Generic.Stack<int> index)
        {
            if (index == null)
            {
                // A null path means this whole value is skipped. An abstract struct reports
                // indirect_offset(-1); otherwise every child adds its own width.
                if (type.Flags.contains(Type.TypeFlags.Abstract))
                {
                    builder.indirect_offset(-1);
                }
                else
                {
                    foreach (Instance it in items)
                    {
                        it._offset_walker(builder, null);
                    }
                }
                return true;
            }
            if (type.Flags.contains(Type.TypeFlags.Abstract))
            {
                // Steps over the size byte that abstract structs write before their fields.
                builder.const_offset(1);
            }
            // The top of the stack is this level's child index, so callers push the innermost
            // index first. All earlier siblings are skipped whole, then the walk goes down into
            // the chosen child if indexes remain. A top of 2 with nothing below walks children 0
            // and 1 and stops at the start of child 2.
            int child_index = index.Peek();
            index.Pop();
            for (int i = 0; i < child_index; ++i)
            {
                items[i]._offset_walker(builder, null);
            }
            if (index.Count != 0)
            {
                return items[child_index]._offset_walker(builder, index);
            }
            return true;
        }

        #endregion
    }
}
