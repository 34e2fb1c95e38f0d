/*
 * Models an enumeration as named long values kept in declaration order. An EnumType can be built
 * empty or from a UDDB enum; in that case the underlying and base types are resolved against the
 * host interface, and the default is matched by value. Lookups by name or value are linear scans
 * that return the first match. The type hash is computed on first request and then cached.
 * DuckEqual compares only values, position by position.
 */
using System;
using System.Collections.Generic;
using Tormeno.Net.Libs;
using Tormeno.UDDB;

namespace Tormeno.Net.Desc
{
    /// <summary>
    /// Element of an enumeration: a named integer value.
    /// </summary>
    public class EnumTypeItem : iEntity
    {
        public EnumTypeItem()
        {
            // Starts with an empty list so Attributes is never null on an item built in code.
            Attributes = new AttributeList();
        }

        public EnumTypeItem(UDDB.EnumItem it) : this()
        {
            this.copyFrom(it);
            // Value is assigned from the source item after copyFrom has run.
            Value = it.Value;
        }

        public long Value { get; set; }

        public int ID { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public AttributeList Attributes { get; set; }

        public override string ToString()
        {
            return Name + "=" + Value;
        }
    }

    /// <summary>
    /// Enumeration over an integer underlying type (wrapper of a UDDB enum, or built in code).
    /// </summary>
    public class EnumType : iEnumType
    {
        private readonly List<EnumTypeItem> elements = new List<EnumTypeItem>();
        private readonly Hash hash = new Hash();

        public EnumType()
        {
            Attributes = new AttributeList();
        }

        public EnumType(iInterface host, UDDB.EnumType t) : this()
        {
            this.copyFrom(t);
            Units = t.Unit;
            // The as cast means a resolved type that is not an IntegerType leaves UnderlayingType
            // null instead of throwing.
            UnderlayingType = InterfaceStuff.resolve(host, t.Type) as IntegerType;
            SuperType = InterfaceStuff.resolve(host, t.BaseType);
            Polymorphous = t.isOverridingRequired();
            // Variants are added in index order, so getElement(i) matches the source's variant i.
            for (int i = 0; i < t.VariantCount; i++)
                addElement(new EnumTypeItem(t.getVariant(i)));
            var def = t.Default;
            // The default is matched by value to the first element that has it. If no element has
            // that value, Default is null.
            Default = def == null ? null : getElementByValue(def.Value);
        }

        #region iEnumType
        public EnumTypeItem Default { get; set; }

        public IntegerType UnderlayingType { get; set; }

        public EnumTypeItem addElement(EnumTypeItem item)
        {
            // Only null is refused; duplicate names and values are accepted.
            if (item == null) throw new ArgumentNullException();
            elements.Add(item);
            return item;
        }

        public void clearElement()
        {
            elements.Clear();
            // Default is cleared as well, since it would otherwise point at an element no longer
            // in the list.
            Default = null;
        }

        public int ElementCount { get { return elements.Count; } }

        public IEnumerable<EnumTypeItem> Elements { get { return elements; } }

        public EnumTypeItem getElement(int index)
        {
            // An index outside 0..ElementCount-1 makes List throw ArgumentOutOfRangeException.
            return elements[index];
        }
        #endregion

        /// <summary>
        /// The first element of that name, or null.
        /// </summary>
        public EnumTypeItem getElement(string name)
        {
            // The name comparison is case-sensitive and ordinal, so "On" does not find "on".
            foreach (var e in elements)
                if (e.Name == name) return e;
            return null;
        }

        /// <summary>
        /// The first element of that value, or null.
        /// </summary>
        public EnumTypeItem getElementByValue(long value)
        {
            foreach (var e in elements)
                if (e.Value == value) return e;
            return null;
        }

        #region iType
        public Instance instantiate()
        {
            return new EnumInstance(this);
        }

        public iType SuperType { get; set; }

        public bool Polymorphous { get; set; }

        public eMetaType MetaType { get { return eMetaType.Enum; } }

        public ulong getTypeHash()
        {
            // The hash is computed only while it is still zero and is reused afterwards. It covers
            // the common type fields, the underlying type, and each element's name and value in
            // list order, so the same elements in another order give a different hash.
            if (hash.isZero)
            {
                TypeStuff.__calcHash(this, hash);
                hash.add(UnderlayingType);
                foreach (var e in elements)
                {
                    hash.add(e.Name);
                    hash.add(e.Value);
                }
            }
            return hash.Value;
        }

        public bool DuckEqual(iType o)
        {
            // Names and the underlying type are ignored: {A=1, B=2} equals {X=1, Y=2} but not
            // {B=2, A=1}.
            var t = o as iEnumType;
            if (t == null || t.ElementCount != ElementCount) return false;
            for (int i = 0; i < ElementCount; i++)
                if (t.getElement(i).Value != getElement(i).Value) return false;
            return true;
        }
        #endregion

        public string Units { get; set; }

        public int ID { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public AttributeList Attributes { get; set; }

        public override string ToString()
        {
            return Name + " - enum type with " + ElementCount + " elements";
        }
    }
}
