/*
 * Holds the items of one array type as a list of Instance objects and keeps that list in step with
 * the type's length rules. A fixed-length array is filled with fresh item instances at
 * construction and never changes size, while a variable array grows and shrinks through Length.
 * Items are created by the item type's instantiate and are reached only through the list, so copy,
 * parse and load all write into existing items. The text form is a bracketed, comma-separated list
 * handled by render and parse. The binary form is an optional one-byte count followed by each
 * item's own encoding.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;

using Tormeno.Net.Libs;
using Tormeno.UDDB.Libs;

namespace Tormeno.Net.Desc
{
    // ArrayType
    public class ArrayInstance : Instance
    {
        /// <summary>
        /// Supplies the fixed-length flag, the fixed length and the item type used to create every
        /// new element.
        /// </summary>
        private ArrayType type;
        private List<Instance> array;

        public ArrayInstance(ArrayType t)
        {
            type = t;
            array = new List<Instance>();
            // A fixed array gets all its items up front, while a variable array starts empty.
            if (t.FixedLength)
                for (int i = 0; i < t.Length; ++i)
                    array.Add(t.ItemType.instantiate());
        }

        public void clear()
        {
            // On a fixed array the Length setter throws unless the fixed length is zero, so this
            // only empties variable arrays.
            Length = 0;
        }

        public int Length
        {
            get { return ItemsCount; }
            set
            {
                // A fixed array accepts only its own length, so setting the same value does
                // nothing and any other value throws.
                if (type.FixedLength)
                {
                    if (value != type.Length)
                        throw new InstanceArgumentException("Попытка изменения длины фиксированного массива.");
                }
                else
                    if (value != ItemsCount)
                {
                    // Shrinking drops the tail items and growing appends new default items, so a
                    // length of 2 set to 5 appends three instances from the item type.
                    if (value < ItemsCount)
                        array.RemoveRange(value, ItemsCount - value);
                    else
                    while(value > ItemsCount)
                        array.Add(type.ItemType.instantiate());
                }
            }
        }

        public Instance add()
        {
            // The setter appends the new item, which is then returned for the caller to fill; on a
            // fixed array the setter throws instead.
            Length += 1;
            return array[array.Count - 1];
        }

        public bool FixedLength
        {
            get { return type.FixedLength; }
        }

        public override iType Class
        { get { return type; } }

        public override dynamic Value
        {
            get { return this; }
            set
            {
                // Assignment copies contents into this array's own items instead of replacing the
                // instance.
                if (value is ArrayInstance)
                    copyFrom((ArrayInstance)value);
                else
                    throw new InstanceTypeMissmatchException(value + " not assignable to ArrayInstance:" + Class.Name);
            }
        }

        /// <summary>
        /// Copies item by item into this array's own instances rather than sharing the source
        /// items. If the source is shorter, a variable array's tail is truncated first, while a
        /// fixed array keeps its length. If the source is longer, a fixed array copies only its
        /// own length, while a variable array grows to match.
        /// </summary>
        public override void copyFrom(Instance ot)
        {
            ArrayInstance ai = ot as ArrayInstance;
            if (ai == null)
                throw new InstanceTypeMissmatchException();
            int end = Length;
            if (end > ai.Length)
            {
                end = ai.Length;
                if (!FixedLength)
                    array.RemoveRange(end, array.Count - end);
            }
            else
                if (!FixedLength)
                    end = ai.Length;
            for (int i = 0; i < end; ++i)
            {
                // Only a variable array that is growing to the source length reaches past its
                // current count here.
                if (array.Count <= i)
                    array.Add(type.ItemType.instantiate());
                array[i].copyFrom(ai.getItem(i));
            }
        }

        public override void parse(string value)
              {
                        parse(new StringStream(value, null));
              }

              private new void parse(StringStream st)
        {
            // The opening bracket must come first; otherwise the text is rejected before any item
            // is touched.
            if(!st.try_skip_token(StringStream.Token.ArrayOpenBracket))
                throw new InstanceSerializationException("Unrecognized array pattern");
            // Resetting first empties a variable array, while a fixed array keeps its length with
            // every item back at its default, so items the text omits stay at default.
            resetToDefault();
            int i = 0;
            while (true)
            {
                      if (st.try_skip_token(StringStream.Token.ArrayCloseBracket))
                                break;
                      if (FixedLength)
                      {
                                              // A fixed array fills its existing slots in order
                                              // and fails on the first item beyond its length.
                                              if (i < Length)
                                                    getItem(i).load(st);
                              else
                                        throw new InstanceSerializationException("Too many items");
                      }
                      else
                      {
                        add().load(st);
                      }
                      ++i;

                      // The separator is skipped when present but not required, and a trailing
                      // comma before the closing bracket is accepted.
                      st.try_skip_token(StringStream.Token.Comma);
                   }
        }

        public override void render(StringStream dest)
        {
              dest.push('[');

                      for (int i = 0; i < array.Count; ++i)
                      {
                        array[i].render(dest);
                                // No comma follows the last item, so three items render as [a,b,c]
                                // and an empty array as [].
                                if (i < array.Count - 1)
                                                   dest.push(',');
                      }

              dest.push(']');
        }

        public override void resetToDefault()
        {
            if (type.FixedLength)
            {
                // A fixed array keeps its items and resets each one, while a variable array drops
                // all of them.
                for (int i = 0; i < type.Length; ++i)
                    array[i].resetToDefault();
              }
              else
                Length = 0;
        }

        public override Instance getItem(int index)
        {
            return array[index];
        }

        public override int ItemsCount
        {
            get { return array.Count; }
        }

        public override void save(SerialStream st)
        {
            // The length prefix is a single byte, so items beyond 255 are not written and the
            // prefix always matches the items that follow.
            int l = !FixedLength && Length > 255 ? 255 : Length;
            // A fixed array writes no count, because its length comes from the type.
            if (!FixedLength)
                SerialStreamStuff.push_byte(st, (byte)l);
            for (int i = 0; i < l; ++i)
                getItem(i).save(st);
        }

        public override void load(SerialStream st)
        {
            // The count byte resizes a variable array before its items are read, so at most 255
            // items come back.
            if (!FixedLength)
                Length = SerialStreamStuff.pop_byte(st);
            for (int i = 0; i < Length; ++i)
            {
                try
                {
                    getItem(i).load(st);
                }
                catch (InstanceSerializationException e)
                {
                    // Failures are rewrapped with the item index so a nested error reports where
                    // in the array it happened; other exception types keep their message.
                    throw new InstanceSerializationException(e, string.Format("[{0}]", i));
                }
                catch (Exception e)
                {
                    throw new InstanceSerializationException(e, string.Format("[{0}]", i),e.Message);
                }
            }


        }

        public override bool update(SerialStream st)
        {
            bool r = false;
            if (!FixedLength)
            {
                // The result is true if the length or any item changed, and the loop still updates
                // every item after a change so that each one reads its part of the stream.
                int l = SerialStreamStuff.pop_byte(st);
                if (l != Length)
                    r = true;
                Length = l;
            }

            for (int i = 0; i < Length; ++i)
                if (getItem(i).update(st))
                    r = true;
            return r;
        }

        public override void save(StringStream st)
        {
            render(st);
        }

        public override void load(StringStream st)
        {
            parse(st);
        }

        public override bool Equals(Instance other)
        {
            ArrayInstance ai = other as ArrayInstance;
            if (ai == null)
                return false;
            // Arrays of different length are never equal; otherwise items are compared pairwise in
            // order.
            if (Length != ai.Length)
                return false;
            for (int i = 0; i < Length; ++i) 
                if (!array[i].Equals(ai.getItem(i)))
                    return false;
            return true;
        }

        public override string ToString()
        {
            var r = new StringStream();
            render(r);
            return r.ToString();
        }

        protected override int InternalGetHashCode()
        {
            // Item hashes are folded in order as current*397 ^ item hash, starting from 0, so an
            // empty array hashes to 0 and item order changes the result.
            return array.Aggregate(0,(current, t) => current*397 ^ t.GetHashCode());
        }

        public override bool observe(iInstanceObserver observator)
        {
            // A false from the array callback stops the walk and is passed up, while a false from
            // open skips the items and close but still returns true.
            if (!observator.array(this))
                return false;
            if (!observator.open(this, ItemsCount, !FixedLength))
                return true;
            for (int i = 0; i < Length; ++i)
            {
                      // An item returning false ends the item loop early, yet close is still
                      // called and the array returns true.
                      if (!getItem(i).observe(observator))
                                break;
            }
              observator.close();
              return true;
        }

        public override bool TryConvert(ConvertBinder binder, out object result)
        {
            if(binder.ReturnType==typeof(Instance[]))
            {
                // The new array holds the same item objects, not copies of them.
                Instance[] ar = new Instance[Length];
                for (int i = 0; i < Length; ++i)
                    ar[i] = array[i];
                result= ar;
                return true;
            }
            if(binder.ReturnType==typeof(string))
            {
                result = ToString();
                return true;
            }
            return base.TryConvert(binder, out result);
        }

        public override bool TryGetIndex(GetIndexBinder binder, object[] indexes, out object result)
        {
            if (binder.CallInfo.ArgumentCount == 1)
            {
                // Any cast or range failure on the index is rewrapped as a type mismatch.
                try
                {
                    result = array[(int)indexes[0]];
                    return true;
                }
                catch (Exception e)
                {
                    throw new InstanceTypeMissmatchException(e);
                }
            }
            return base.TryGetIndex(binder, indexes, out result);
        }

        public override bool TrySetIndex(SetIndexBinder binder, object[] indexes, object value)
        {
            if (binder.CallInfo.ArgumentCount == 1 && binder.ReturnType == typeof(Instance))
            {
                try
                {
                    // This replaces the item object itself instead of copying into the existing
                    // item.
                    array[(int)indexes[0]] =(Instance) value;
                    return true;
                }
                catch (Exception e)
                {
                    throw new InstanceTypeMissmatchException(e);
                }
            }
            return base.TrySetIndex(binder, indexes, value);
        }
    }
}
