/*
 * Defines an array type and the instances it creates. ArrayType holds an item type and a length; a
 * length of 0 marks a variable array, whose element count travels with the data and is capped at
 * 255. It checks a parsed definition in init and validate, and stores itself through save and
 * load. It also reads and writes instance values in a binary form and a bracketed text form.
 * ArrayInstance keeps a list of element instances that only grows, plus a visible count, and hands
 * all value serialization back to its ArrayType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tormeno.UDDB.Libs;

namespace Tormeno.UDDB
{
    public class ArrayType : SimpleType
    {

        #region Constructors

        public ArrayType()
            : this(null, 0)
        { }

        /// <summary>
        /// A length of 0 means variable-length. The size is not computed here; only the Length
        /// setter derives it.
        /// </summary>
        public ArrayType(string name, int length)
        {
            this.Name = name;
            this.length = length;
        }

        #endregion

        #region Type

        /// <summary>
        /// Two arrays are equal only when the length, the item type and the base-class state all
        /// match. The item types are compared through safeEquals, and a non-array type is never
        /// equal.
        /// </summary>
        public override bool Equals(Type t)
        {
            ArrayType at = t as ArrayType;
            if (at == null)
                return false;

            return length == at.length && safeEquals(type, at.ItemType) && 
                base.Equals(t);
        }

        /// <summary>
        /// Uses only the base hash. This stays consistent with Equals because two equal arrays must
        /// also pass base.Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion

        #region Instance

        /// <summary>
        /// Drops the item type reference before the base teardown runs.
        /// </summary>
        public override void die()
        {
            type = null;
            base.die();
        }

        public override Instance instantiate()
        {
            return new ArrayInstance(this);
        }
        #endregion

        #region Properties

        /// <summary>
        /// The setter also recomputes size as length times item byte size, so ItemType must be set
        /// first. For example, a length of 4 over a 2-byte item gives a size of 8. init and
        /// copyFrom write the field directly and skip this step.
        /// </summary>
        public int Length
        {
            get { return length; }
            set
            {
                length = value;
                size = length * type.Bytesize;
            }
        }

        public Type ItemType
        {
            get { return type; }
            set { type = value; }
        }

        public override MetaType MetaType
        {
            get { return MetaType.Array; }
        }
        #endregion

        #region Interface

        /// <summary>
        /// Applies a parsed definition: size becomes the length, and max, min, default and length
        /// are each reported as meaningless for arrays. Errors are reported but parsing continues.
        /// False is returned only when the item type cannot be imported. A size that fails to parse
        /// leaves length at 0, which makes the array variable.
        /// </summary>
        public override bool init(Typedef st, TypeManager tm)
        {
            base.init(st, tm);
            if (st.size != null)
            {
                if (!int.TryParse(st.size, out length))
                {
                    Type.error(this, st.src_line, "Параметр 'size' должен быть числом.");
                }
                else
                {
                    if (Length < 0 || Length > 255)
                        Type.error(this, st.src_line, "Длинна массива должна быть в диапазоне [0, 255].");
                }
            }

            if (st.max != null)
            {
                Type.error(this, st.src_line, "Параметр 'max' для типа 'array' не имеет смысла.");
            }

            if (st.min != null)
            {
                Type.error(this, st.src_line, "Параметр 'min' для типа 'array' не имеет смысла.");
            }

            if (st.def != null)
            {
                Type.error(this, st.src_line, "Параметр 'default' для типа 'array' не имеет смысла.");
            }

            if (st.string_length != null)
            {
                Type.error(this, st.src_line, "Параметр 'length' для типа 'array' не имеет смысла.");
            }

            // For a definition that is not a typedef, the item type is imported by name. Its title
            // and description are passed down as the array's defaults.
            if (st.isTypedef == false)
            {
                string warn;
                type = tm.import(st.type, out warn);
                if (type == null)
                {
                    Type.error(this, st.src_line, warn);
                    return false;
                }

                descAndTitleInheritance(
                        type == null ? null : type.Title,
                        type == null ? null : type.Desc
                    );
            }

            return true;
        }

        /// <summary>
        /// Counts every one of this type's problems and adds them to the base count, rather than
        /// stopping at the first one.
        /// </summary>
        public override int validate()
        {
            int err = 0;

            if (Name == null || Name == string.Empty)
            {
                Type.error(this, "Безымянный массив.");
                err++;
            }

            if (Length < 0 || Length > 255)
            {
                Type.error(this, "Длинна массива должна быть в диапазоне [0, 255].");
                err++;
            }

            if (type == null)
            {
                Type.error(this, "Тип массива неопределен.");
                err++;
            }

            return base.validate() + err;
        }

        /// <summary>
        /// Parent is set before copyFrom because copyFrom resolves the item type through the
        /// parent's TypeManager.
        /// </summary>
        public override Type clone(Interface new_parent)
        {
            var ct =  new ArrayType()
            {
                Parent = new_parent
            };

            ct.copyFrom(this);

            return ct;
        }

        /// <summary>
        /// The argument must be an ArrayType, or the cast throws. The item type is re-imported into
        /// this type's own TypeManager instead of sharing the source's reference.
        /// </summary>
        public override void copyFrom(Type base_type)
        {
            var dst = (ArrayType)base_type;

            base.copyFrom(dst);
            
            length = dst.length;
            type = (Parent as Interface).TypeManager.import(dst.type);
        }

        /// <summary>
        /// Yields the item type as the single dependency.
        /// </summary>
        public override IEnumerable<Type> Dependeces
        {
            get
            {
                yield return type;
            }
        }

        /// <summary>
        /// A fixed array reads exactly Length elements. A variable array first reads a count byte,
        /// so it holds at most 255 elements. Reading stops with false at the first element that
        /// fails, or once the stream reports a negative length.
        /// </summary>
        public override bool deserialize(Instance inst, BinaryStream st)
        {
            int count = length != 0 ? length : st.pop_byte();

            inst.ItemCount = count;
            for (int i = 0; i < count; i++)
            {
                if (st.Length < 0 || inst[i].deserialize(st) == false)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Writes the count byte only for variable arrays, mirroring the binary deserialize. A
        /// count above 255 does not fit the count byte, so nothing is written and false is returned.
        /// </summary>
        public override bool serialize(BinaryStream st, Instance inst)
        {
            // Only a variable array writes the count byte; a fixed array's count is implied by its
            // type.
            if (this.length == 0)
            {
                if (inst.ItemCount > 255)
                    return false;
                st.push_byte((byte)inst.ItemCount);
            }

            for (int i = 0; i < inst.ItemCount; i++)
                inst[i].serialize(st);

            return true;
        }

        /// <summary>
        /// Accepts two text forms. Without a leading '[' the elements simply follow each other in
        /// order. In that form a fixed array reads exactly Length of them, and a variable array
        /// keeps adding elements until the stream is empty or the index passes 255. With '[' each
        /// element is written as index:value; for a variable array, '[2:x]' yields three elements,
        /// with the first two left as created.
        /// </summary>
        public override bool deserialize(Instance inst, StringStream st)
        {
            string value;
            int index = 0;
            // Resets the count so a variable array starts empty. For a fixed array the setter
            // keeps Length instead.
            inst.ItemCount = 0;

            var t = st.pop_token(out value);
            if (t != StringStream.Token.ArrayOpenBracket)
            {
                // Puts the peeked token back so that the first element can read it.
                st.rollback_pop();

                while (true)
                {
                    if (length != 0)
                    {
                        if (inst[index].deserialize(st) == false) return false;

                        if (++index == length) break;
                    }
                    else
                    {
                        inst.ItemCount = inst.ItemCount + 1;
                        if (inst[index].deserialize(st) == false) return false;
                        ++index;

                        t = st.pop_token(out value);
                        if (t != StringStream.Token.Empty)
                        {
                            st.rollback_pop();
                            if (index <= 255) continue;
                        }
                        break;
                    }
                }
            }
            else
            {
                while (true)
                {
                    t = st.pop_token(out value);
                    switch (t)
                    {
                        // Running out of input before ']' is a failure.
                        case StringStream.Token.Empty: return false;
                        case StringStream.Token.IntegerDigit:
                            {
                                int need_index = int.Parse(value);
                                // A variable array grows to cover the largest index seen. A fixed
                                // array rejects any index at or beyond Length.
                                if (length == 0)
                                {
                                    if (need_index > 255 || need_index < 0) 
                                        return false;
                                    if (need_index >= inst.ItemCount) 
                                        inst.ItemCount = need_index + 1;
                                }
                                else
                                {
                                    if (need_index >= length)
                                        return false;
                                }
                                t = st.pop_token(out value);
                                if (t != StringStream.Token.Colon) 
                                    return false;
                                if (inst[need_index].deserialize(st) == false)
                                    return false;
                            }
                            break;
                        // Commas between entries carry no meaning here and are skipped.
                        case StringStream.Token.Comma: break;
                        case StringStream.Token.ArrayCloseBracket:
                            return true;
                        default:
                            return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Always writes the indexed bracket form. For example, two elements with texts a and b
        /// give '[0:a, 1:b]', which the bracket branch of the text deserialize reads back.
        /// </summary>
        public override bool serialize(StringStream st, Instance inst)
        {
            st.push('[');

            for (int i = 0; i < inst.ItemCount; i++)
            {
                st.push(i);
                st.push(':');

                inst[i].serialize(st);

                if (i != inst.ItemCount - 1)
                {
                    st.push(',');
                    st.push(' ');
                }
            }

            st.push(']');

            return true;
        }

        /// <summary>
        /// Checks only the item type's name against the pool.
        /// </summary>
        public override bool isAllDependencesPresent(Dictionary<string, Type> type_pool)
        {
            return type_pool.ContainsKey(type.Name);
        }

        /// <summary>
        /// Writes the base data, then the item type name, then the length. load must read them in
        /// this same order.
        /// </summary>
        public override void save(XWriteStream st)
        {
            st.open(7);

            base.save(st);

            StreamStuff.push(st.Node.Data, type.Name);
            StreamStuff.push(st.Node.Data, length);

            st.close();
        }

        /// <summary>
        /// Resolves the item type from its stored name before reading the length, matching the
        /// order that save writes.
        /// </summary>
        public override void load(XReadStream st)
        {
            base.load(st);

            type = this.quick_resolve(StreamStuff.pop_string(st.Node.Data));
            length = StreamStuff.pop_int(st.Node.Data);
        }
        #endregion

        /// <summary>
        /// Produces text such as 'Foo - array of Bar[4] ID:...', or 'Foo - array of Bar[] ID:...'
        /// for a variable array.
        /// </summary>
        public override string ToString()
        {
            return Name + " - array of " + (type == null ? "unresolved type" : type.Name) +
                    "[" + (Length == 0 ? string.Empty : Length.ToString()) + "]" + " ID:" + ID;
        }

        /// <summary>
        /// A value of 0 means variable length; any other value is the fixed element count.
        /// </summary>
        private int length;
        private Type type;
    }

    /// <summary>
    /// Holds the element instances of one array value.
    /// </summary>
    public class ArrayInstance : Instance
    {

        #region Constructors

        /// <summary>
        /// type must be assigned before ItemCount because the ItemCount setter reads it. A fixed
        /// array is filled with Length elements at once; a variable array starts with none.
        /// </summary>
        public ArrayInstance(ArrayType t)
            : base(t)
        {
            type = t;
            list = new List<Instance>(t.Length == 0 ? 4 : t.Length);
            ItemCount = t.Length;
        }

        #endregion

        #region Type-processing

        public override Type Type
        {
            get { return type; }
        }

        #region Property

        /// <summary>
        /// Arrays have no numeric value, so both accessors throw.
        /// </summary>
        public override Int64 Integer
        {
            get { throw new Exception("The method or operation is not implemented."); }
            set { throw new Exception("The method or operation is not implemented."); }
        }

        public override double Real
        {
            get { throw new Exception("The method or operation is not implemented."); }
            set { throw new Exception("The method or operation is not implemented."); }
        }

        /// <summary>
        /// The text value is the bracketed serialize output. Setting it parses through tryParse and
        /// discards the success flag.
        /// </summary>
        public override string String
        {
            get
            {
                StringStream st = new StringStream();
                serialize(st);
                return st.ToString();
            }
            set { tryParse(value); }
        }

        /// <summary>
        /// Loads the text into a fresh stream and runs the type's text deserialize on it.
        /// </summary>
        public override bool tryParse(string val)
        {
            StringStream st = new StringStream();
            st.push(val);
            return deserialize(st);
        }

        /// <summary>
        /// Resets only the elements within the current count; list items beyond it are left alone.
        /// </summary>
        public override void resetToDefault()
        {
            for (int i = 0; i < count; i++)
            {
                list[i].resetToDefault();
            }
        }

        #endregion

        #region Operator

        /// <summary>
        /// Returns null rather than throwing for an index outside the current count, even when the
        /// list still holds an item at that position.
        /// </summary>
        public override Instance this[int inx]
        {
            get
            {
                if (inx >= ItemCount || inx < 0)
                    return null;

                return list[inx];
            }
        }

        /// <summary>
        /// Accepts a plain number or a number prefixed with 'i', so 'i3' and '3' both reach element
        /// 3. Anything that is not numeric gives null.
        /// </summary>
        public override Instance this[string item_name]
        {
            get
            {
                if (item_name[0] == 'i')
                    item_name = item_name.Substring(1);

                int n;
                if (int.TryParse(item_name, out n))
                    return this[n];
                else
                    return null;
            }
        }
        #endregion

        /// <summary>
        /// A fixed array ignores the assigned value and keeps Length. Raising the count creates
        /// element instances of the item type, each tagged with an ArrayItemType titled by its
        /// position, such as '[2]'. Lowering the count only hides elements, which are reused when
        /// the count rises again.
        /// </summary>
        public override int ItemCount
        {
            get { return count; }
            set
            {
                count = type.Length == 0 ? value : type.Length;
                if (count > list.Count)
                {
                    int need_alloc = count - list.Count;

                    for (int k = 0; k < need_alloc; k++)
                    {
                        Instance inst = create(this, type.ItemType);

                        var o = new ArrayItemType();
                        o.Title = "[" + list.Count.ToString() + "]";
                        inst.ItemObject = o;

                        list.Add(inst);
                    }
                }//New allocation
            }
        }

        /// <summary>
        /// All four stream methods hand the work back to ArrayType, which owns the formats.
        /// </summary>
        public override bool deserialize(StringStream st)
        {
            return type.deserialize(this, st);
        }

        public override bool deserialize(BinaryStream st)
        {
            return type.deserialize(this, st);
        }

        public override bool serialize(StringStream st)
        {
            return type.serialize(st, this);
        }

        public override bool serialize(BinaryStream st)
        {
            return type.serialize(st, this);
        }

        #endregion

        /// <summary>
        /// Backing store that only grows; count marks how many of its items are live.
        /// </summary>
        private List<Instance> list;
        private int count;
        private ArrayType type;

        /// <summary>
        /// Describes the element layout to the builder. Without an index path it reports a loop: an
        /// indirect count of the list size for a variable array, or a constant Length for a fixed
        /// one. It then walks only the first element as the pattern for all. With a path it pops
        /// the target index, reports that many preceding elements as a constant loop, and then
        /// continues into the target element with the rest of the path. It returns false when there
        /// are no elements to walk.
        /// </summary>
        public override bool _offset_walker(iOffsetExtractor builder, Stack<int> index )
        {
            if (index == null)
            {
                if ( type.Length == 0 )
                    builder.indirect_loop_count(list.Count);
                else
                    builder.const_loop_count(type.Length);

                if ( list.Count == 0 ) return false;

                builder.open();
                list[0]._offset_walker( builder, null );
                builder.close();
            }
            else
            {
                int move_to = index.Peek();
                index.Pop();

                builder.const_loop_count( move_to );
                if (list.Count == 0) return false;

                builder.open();
                list[0]._offset_walker( builder, null );
                builder.close();

                if ( index.Count != 0 )
                    return list[move_to]._offset_walker( builder, index );
            }

            return true;
        }
    }
}
