/*
 * Holds a bitfield as one IntegerInstance per field, in the type's item order, and derives the
 * whole integer by packing the fields through BitfieldValue. The integer paths (wire save and
 * load, equality, hashing, copying and conversion) go through that packed value, while text
 * rendering and parsing work field by field. Fields are found by position through type.getItem(i)
 * and by name through getItem(name), so the items array must stay aligned with the type's items.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Tormeno.Net.Libs;
using Tormeno.UDDB.Libs;

namespace Tormeno.Net.Desc
{
    /// <summary>
    /// Value of a bitfield: one integer instance per field; the whole value is the fields packed
    /// at their offsets and goes on the wire as the underlying integer.
    /// </summary>
    public class BitfieldInstance : Instance
    {
        readonly BitfieldType type;
        readonly IntegerInstance[] items;

        public BitfieldInstance(BitfieldType t)
        {
            type = t;
            items = new IntegerInstance[t.ItemsCount];
            // The array is sized by ItemsCount and filled from BitfieldItems, so the two must
            // agree in count and order. Each field instance copies its entity data from its type
            // item.
            int n = 0;
            foreach (BitfieldTypeItem a in t.BitfieldItems)
            {
                var i = new IntegerInstance(a);
                i.copyFrom((iEntity)a);
                items[n++] = i;
            }
            // The default is applied as a packed value and then split, so type.Default sets every
            // field at once.
            resetToDefault();
        }

        public BitfieldType Type { get { return type; } }

        /// <summary>
        /// The fields packed at their offsets; setting it splits the value into the fields.
        /// </summary>
        public long BitfieldValue
        {
            get
            {
                long v = 0;
                for (int i = 0; i < items.Length; i++)
                {
                    var f = (BitfieldTypeItem)type.getItem(i);
                    // Max acts as the field's mask before the shift. Example: a at offset 0 with
                    // Max 7 holding 5, and b at offset 3 with Max 31 holding 2, give 5 | (2 << 3)
                    // = 21. A field holding 9 would add only 9 & 7 = 1.
                    v |= (items[i].IntegerValue & f.Max) << f.Offset;
                }
                return v;
            }
            set
            {
                for (int i = 0; i < items.Length; i++)
                {
                    var f = (BitfieldTypeItem)type.getItem(i);
                    // The reverse split: 21 gives a = 21 & 7 = 5 and b = (21 >> 3) & 31 = 2. Bits
                    // outside every field are lost.
                    items[i].IntegerValue = (value >> f.Offset) & f.Max;
                }
            }
        }

        /// <summary>
        /// Each field with its value.
        /// </summary>
        public IEnumerable<KeyValuePair<BitfieldTypeItem, long>> Items
        {
            get
            {
                for (int i = 0; i < items.Length; i++)
                    yield return new KeyValuePair<BitfieldTypeItem, long>((BitfieldTypeItem)type.getItem(i), items[i].IntegerValue);
            }
        }

        public IntegerInstance this[int index] { get { return items[index]; } }

        public override int ItemsCount { get { return items.Length; } }

        public override Instance getItem(int index) { return items[index]; }

        public override iType Class { get { return type; } }

        public override dynamic Value
        {
            get { return this; }
            set
            {
                // Assignment tries an instance copy first, then text, then any value
                // Convert.ToInt64 accepts. A failing conversion is rethrown as a type mismatch
                // that names the bitfield type.
                if (value is Instance) copyFrom((Instance)value);
                else if (value is string) parse((string)value);
                else
                {
                    try { BitfieldValue = Convert.ToInt64(value); }
                    catch (Exception e) { throw new InstanceTypeMissmatchException(e, value + " not assignable to BitfieldInstance:" + Class.Name); }
                }
            }
        }

        public override void copyFrom(Instance o)
        {
            // Only bitfield or integer sources are accepted. Either one is copied as a single
            // integer, so a bitfield of another type is taken bit for bit, not field by field.
            if (o is BitfieldInstance) BitfieldValue = ((BitfieldInstance)o).BitfieldValue;
            else if (o is IntegerInstance) BitfieldValue = ((IntegerInstance)o).IntegerValue;
            else throw new InstanceTypeMissmatchException();
        }

        /// <summary>
        /// An integer sets the whole value; "{name:v,...}" sets fields by name or position.
        /// </summary>
        public override void parse(string value)
        {
            long v;
            // A plain integer is tried first; anything else must be the braced form, or load
            // throws.
            if (long.TryParse(value, out v)) { BitfieldValue = v; return; }
            load(new StringStream(value, null));
        }

        public override void render(StringStream dest)
        {
            dest.push('{');
            for (int i = 0; i < items.Length; i++)
            {
                // Field names appear only in human mode; otherwise the values follow each other by
                // position.
                if (dest.HumanMode)
                {
                    dest.push(items[i].Name);
                    dest.push(':');
                }
                items[i].render(dest);
                if (i < items.Length - 1) dest.push(',');
            }
            dest.push('}');
        }

        public override void resetToDefault()
        {
            BitfieldValue = type.Default;
        }

        public override void save(SerialStream st)
        {
            // The wire form is the packed integer alone, written with the underlying type's size
            // and sign.
            st.push_integer(BitfieldValue, type.UnderlayingType.Size, type.UnderlayingType.Signed);
        }

        public override void load(SerialStream st)
        {
            BitfieldValue = st.pop_integer(type.UnderlayingType.Size, type.UnderlayingType.Signed);
        }

        public override bool update(SerialStream st)
        {
            long was = BitfieldValue;
            load(st);
            return was != BitfieldValue;
        }

        public override void save(StringStream st)
        {
            render(st);
        }

        public override void load(StringStream st)
        {
            if (!st.try_skip_token(StringStream.Token.StructOpenBracket)) throw new InstanceSerializationException("Unrecognized bitfield pattern");
            // Entries may be given by index or by field name; only the listed fields are loaded
            // here.
            st.try_parse_keyvalue_list(StringStream.Token.StructCloseBracket, (int index, StringStream stream) => { items[index].load(stream); }
                , (string name, StringStream stream) => { getItem(name).load(stream); });
        }

        public override bool Equals(Instance other)
        {
            // Equality and the hash both use the packed value, so a bitfield equals an
            // IntegerInstance holding the same number.
            if (other is BitfieldInstance) return BitfieldValue == ((BitfieldInstance)other).BitfieldValue;
            if (other is IntegerInstance) return BitfieldValue == ((IntegerInstance)other).IntegerValue;
            return false;
        }

        protected override int InternalGetHashCode()
        {
            return BitfieldValue.GetHashCode();
        }

        public override bool observe(iInstanceObserver observator)
        {
            if (!observator.bitfield(this)) return false;
            // A false from bitfield stops the whole walk, while a false from open only skips the
            // fields. A field's false ends the loop early, but close is still called.
            if (!observator.open(this, ItemsCount, true)) return true;
            for (int i = 0; i < ItemsCount; i++) if (!getItem(i).observe(observator)) break;
            observator.close();
            return true;
        }

        public override string ToString()
        {
            var sr = new StringStream();
            render(sr);
            return sr.ToString();
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            // An unknown name throws rather than returning false.
            Instance a = getItem(binder.Name);
            if (a != null)
            {
                result = a;
                return true;
            }
            throw new InstanceArgumentException("Unknown field name '" + binder.Name + "' in bitfield " + Class.Name);
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            Instance a = getItem(binder.Name);
            if (a != null)
            {
                a.Value = value;
                return true;
            }
            throw new InstanceArgumentException("Unknown field name '" + binder.Name + "' in bitfield " + Class.Name);
        }

        public override bool TryConvert(ConvertBinder binder, out object result)
        {
            // Numeric target types are served from the packed value first; a request for Instance
            // gets the object itself.
            if (Instance.tryConvertLong(BitfieldValue, binder.ReturnType, out result))
                return true;
            if (binder.ReturnType == typeof(Instance))
            {
                result = this;
                return true;
            }
            return base.TryConvert(binder, out result);
        }
    }
}
