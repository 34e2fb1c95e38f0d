/*
 * Holds the value of a union type as one lazily created instance per item, where the instance at
 * item_index is the current one. Selection always goes through select, which is reached from
 * ItemIndex, ItemID, ItemName, UnionItem, copyFrom and the load methods. Rendering, equality,
 * hashing and dynamic member access act on the current item only. The binary form is a length
 * byte, the item ID byte and the item's own encoding; the text form is {name:value}.
 */
using Tormeno.UDDB;
using System;
using Tormeno;
using Tormeno.UDDB.Libs;
using Tormeno.Net.Libs;
using System.Dynamic;

namespace Tormeno.Net.Desc
{
    public class UnionInstance : Instance
    {
        private UnionType type;
        private int item_index;

        private Instance[] instances;

        public UnionInstance(UnionType t)
        {
            this.type = t;
            this.item_index = 0;
            // One slot per item; a slot stays null until its item is first selected. A type with
            // no items makes resetToDefault throw InstanceArgumentException here.
            this.instances = new Instance[t.ItemsCount];
            this.resetToDefault();
        }

        public int ItemIndex
        {
            get { return this.item_index; }
            set
            {
                if (value < 0 || value >= this.type.ItemsCount) throw new InstanceArgumentException();
                this.select(value);
            }
        }

        public int ItemID
        {
            get { return this.UnionItem.ItemID; }
            set
            {
                var index = this.type.getIndexByItemId(value);
                if (index < 0) throw new InstanceArgumentException();
                this.select(index);
            }
        }

        public Instance ItemValue
        {
            get { return this.instances[this.item_index]; }
        }

        public string ItemName
        {
            get { return this.type.getItem(this.item_index).Name; }
            set
            {
                for (int i = 0; i < this.type.ItemsCount; i++) {
                    if (value == this.type.getItem(i).Name) {
                        this.select(i);
                        return;
                    }
                }
                throw new InstanceArgumentException();
            }
        }

        public UnionTypeItem UnionItem
        {
            get { return this.type.getItem(this.item_index) as UnionTypeItem; }
            set
            {
                var index = this.type.getIndexByItemId(value.ItemID);
                if (index < 0) throw new InstanceArgumentException();
                this.select(index);
            }
        }

        /// <summary>
        /// Creates an item's instance only on first selection and keeps the earlier ones, so
        /// switching back to an item restores the value it last held instead of a default.
        /// </summary>
        private void select(int index)
        {
            if (this.instances[index] == null)
                this.instances[index] = this.type.getItem(index).Type.instantiate();
            this.item_index = index;
        }

        public override iType Class { get { return this.type; } }

        /// <summary>
        /// Reading yields the union itself. Writing an Instance copies it in through copyFrom; any
        /// other value goes to the current item's Value.
        /// </summary>
        public override dynamic Value
        {
            get { return this; }
            set
            {
                if (value is Instance)
                    this.copyFrom(value as Instance);
                else
                    this.ItemValue.Value = value;
            }
        }

        /// <summary>
        /// A union source must have this type's hash, and then its selected index and value are
        /// copied. Any other instance selects the first item whose type hash matches its class; for
        /// example, if only item 2 matches, item 2 becomes current and receives the copy. No match
        /// throws InstanceTypeMissmatchException.
        /// </summary>
        public override void copyFrom(Instance o)
        {
            if (o is UnionInstance) {
                var io = (o as UnionInstance);
                if (this.Class.getTypeHash() == o.Class.getTypeHash()) {
                    this.select(io.ItemIndex);
                    this.ItemValue.copyFrom(io.ItemValue);
                } else
                    throw new InstanceTypeMissmatchException();
            } else {
                for (int i = 0; i < this.type.ItemsCount; i++) {
                    if (this.type.getItem(i).Type.getTypeHash() == o.Class.getTypeHash()) {
                        this.select(i);
                        this.ItemValue.copyFrom(o);
                        return;
                    }
                }
                throw new InstanceTypeMissmatchException();
            }
        }

        /// <summary>
        /// Text starting with the struct open bracket is read as the full {name:value} form;
        /// anything else is parsed into the currently selected item.
        /// </summary>
        public override void parse(string value)
        {
            var ss = new StringStream(value, null);
            if (ss.test_token(StringStream.Token.StructOpenBracket))
                this.load(ss);
            else
                this.ItemValue.parse(value);
        }

        /// <summary>
        /// Renders only the current item's value, without its name, so the output differs from
        /// save(StringStream).
        /// </summary>
        public override void render(StringStream dest)
        {
            this.ItemValue.render(dest);
        }

        public override void resetToDefault()
        {
            this.ItemIndex = 0;
            this.ItemValue.resetToDefault();
        }
        /// <summary>
        /// A zero placeholder reserves the length byte. After the body is written, the stream
        /// rewinds to store the number of bytes that follow it, then returns to the end; for
        /// example, a 4-byte item value gives 1 + 4 = 5. Only the low 8 bits of ItemID are written.
        /// </summary>
        public override void save(SerialStream st)
        {
            int pos_size = 0, pos_after = 0;
            pos_size = st.WritePosition;
            st.push_byte(0);
            st.push_byte((byte)this.ItemID);
            this.ItemValue.save(st);
            pos_after = st.WritePosition;
            st.WritePosition = pos_size;
            st.push((byte)(pos_after - pos_size - 1));
            st.WritePosition = pos_after;
        }

        /// <summary>
        /// The length byte is read and ignored. The item ID byte selects the item, which throws
        /// InstanceArgumentException if the type has no such ID, and the item then decodes itself.
        /// </summary>
        public override void load(SerialStream st)
        {
            int read_start = st.ReadPosition;
            st.pop_byte();
            this.ItemID = st.pop_byte();
            this.ItemValue.load(st);
        }

        public override bool update(SerialStream st)
        {
            int read_start = st.ReadPosition;
            st.pop_byte();
            bool update = false;
            byte w_itemid = st.pop_byte();
            if (this.ItemID != w_itemid)
                update = true;
            this.ItemID = w_itemid;
            // The item's update is evaluated first, so its bytes are always consumed even when the
            // ID change alone already makes the result true.
            return this.ItemValue.update(st) || update;
        }

        public override void save(StringStream st)
        {
            st.push('{');
            st.push(this.ItemName);
            st.push(':');
            this.ItemValue.save(st);
            st.push('}');
        }

        /// <summary>
        /// Every token must match exactly or InstanceSerializationException is thrown; an unknown
        /// item name throws InstanceArgumentException from ItemName.
        /// </summary>
        public override void load(StringStream st)
        {
            if (!st.try_skip_token(StringStream.Token.StructOpenBracket)) throw new InstanceSerializationException("Unrecognized union pattern");
            string item_name;
            if (st.pop_token(out item_name) != StringStream.Token.Token) throw new InstanceSerializationException("Unrecognized union pattern");
            this.ItemName = item_name;
            StringStream.Token t;
            if ((t =  st.pop_token(out item_name)) != StringStream.Token.Colon) throw new InstanceSerializationException("Unrecognized union pattern");
            this.ItemValue.load(st);
            if (!st.try_skip_token(StringStream.Token.StructCloseBracket)) throw new InstanceSerializationException("Unrecognized union pattern");
        }

        /// <summary>
        /// Against another union, the index, the value and the type hash must all agree; against
        /// any other instance, only the current item's value is compared.
        /// </summary>
        public override bool Equals(Instance other)
        {
            if (other is UnionInstance) {
                var o = (other as UnionInstance);
                return this.ItemIndex == o.ItemIndex && this.ItemValue.Equals(o.ItemValue) && this.Class.getTypeHash() == o.Class.getTypeHash();
            } else {
                return this.ItemValue.Equals(other);
            }
        }

        public override string ToString()
        {
            var ss = new StringStream();
            this.render(ss);
            return ss.ToString();
        }

        protected override int InternalGetHashCode()
        {
            return (this.ItemIndex * 397 ^ this.ItemValue.GetHashCode());
        }

        /// <summary>
        /// A false from union stops the walk and is returned; a false from open skips the current
        /// item but still reports true.
        /// </summary>
        public override bool observe(iInstanceObserver observator)
        {
            if (!observator.union(this)) return false;
            if (!observator.open(this, 1, true)) return true;
            this.ItemValue.observe(observator);
            observator.close();
            return true;
        }

        /// <summary>
        /// Only the currently selected item's name can be read; any other name throws instead of
        /// returning false.
        /// </summary>
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {

            if (this.ItemName == binder.Name) {
                result = this.ItemValue;
                return true;
            } else
                throw new InstanceArgumentException("Unknown field name '" + binder.Name + "' in union " + this.Class.Name);
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            this.ItemName = binder.Name;
            this.ItemValue.Value = value;
            return true;
        }

    }
}
