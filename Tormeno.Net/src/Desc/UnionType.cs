/*
 * Builds the description of a union type, either by hand or from a UDDB struct record marked as a
 * union. Each item is a struct item plus the ItemID that tags it on the wire. The UDDB constructor
 * copies the common fields, resolves the base type through the interface and adds the items in
 * record order. getIndexByItemId maps a received tag back to an item position. getTypeHash works
 * out the type hash once into the Hash field and returns the stored value on later calls.
 */
using System;
using System.Collections.Generic;
using Tormeno.Net.Libs;
using Tormeno.UDDB;

namespace Tormeno.Net.Desc
{
    /// <summary>
    /// Item of a union: a struct item with the union item ID that goes on the wire.
    /// </summary>
    public class UnionTypeItem : StructTypeItem
    {
        public UnionTypeItem() { }

        public UnionTypeItem(string name, iType t, int item_id) : base(name, t)
        {
            ItemID = item_id;
        }

        /// <summary>
        /// The wire tag comes from the record's UnionItemID; the rest of the item is filled in by
        /// the StructTypeItem constructor.
        /// </summary>
        public UnionTypeItem(iInterface ifc, Tormeno.UDDB.StructItem t) : base(ifc, t)
        {
            ItemID = t.UnionItemID;
        }

        public int ItemID { get; set; }
    }

    /// <summary>
    /// Union: one of its items at a time, tagged by the item's ItemID (a UDDB struct record
    /// marked as a union).
    /// </summary>
    public class UnionType : iUnionType
    {
        /// <summary>
        /// Items stay in the order they were added. getItem and DuckEqual address them by this
        /// position, while the wire uses ItemID.
        /// </summary>
        private readonly List<UnionTypeItem> items = new List<UnionTypeItem>();
        /// <summary>
        /// Holds the type hash; it stays zero until the first getTypeHash call fills it.
        /// </summary>
        private readonly Hash hash = new Hash();

        public UnionType()
        {
            Attributes = new AttributeList();
        }

        public UnionType(iInterface ifc, Tormeno.UDDB.StructType t) : this()
        {
            this.copyFrom(t);
            Units = t.Unit;
            SuperType = ifc.resolve(t.BaseType);
            // Item i of the record becomes position i here.
            for (int i = 0; i < t.ItemCount; i++) addItem(new UnionTypeItem(ifc, t[i]));
            Polymorphous = t.isOverridingRequired();
        }

        public UnionTypeItem addItem(UnionTypeItem t)
        {
            // ItemIDs are not checked for duplicates; when two items share one, getIndexByItemId
            // finds the earlier.
            if (t == null) throw new ArgumentNullException();
            items.Add(t);
            return t;
        }

        public void clearItems()
        {
            items.Clear();
        }

        /// <summary>
        /// Position of the item with that ItemID, or -1.
        /// </summary>
        public int getIndexByItemId(int item_id)
        {
            // Linear search returning the first match. With items whose ItemIDs are 5 and 7, an ID
            // of 7 gives 1 and an ID of 9 gives -1.
            for (int i = 0; i < items.Count; i++)
                if (items[i].ItemID == item_id) return i;
            return -1;
        }

        public Instance instantiate()
        {
            return new UnionInstance(this);
        }

        public string Units { get; set; }
        public iType SuperType { get; set; }
        public bool Polymorphous { get; set; }
        public eMetaType MetaType { get { return eMetaType.Union; } }

        /// <summary>
        /// Only the item count and the item types, position by position, are compared; names,
        /// ItemIDs and titles are not.
        /// </summary>
        public bool DuckEqual(iType o)
        {
            var ou = o as iUnionType;
            if (ou == null || ou.ItemsCount != ItemsCount) return false;
            for (int i = 0; i < ItemsCount; i++)
                if (!getItem(i).Type.DuckEqual(ou.getItem(i).Type)) return false;
            return true;
        }

        public int ID { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public AttributeList Attributes { get; set; }

        public int ItemsCount { get { return items.Count; } }
        public IEnumerable<iTypeProxy> Items { get { return items; } }
        public iTypeProxy getItem(int index) { return items[index]; }

        public ulong getTypeHash()
        {
            // The hash is computed only while it is zero: first the common type fields, then each
            // item's hash followed by its ItemID. Two unions that differ only in their tags
            // therefore hash differently.
            if (hash.isZero)
            {
                TypeStuff.__calcHash((iType)this, hash);
                foreach (var a in items)
                {
                    a.calcTypeHash(hash);
                    hash.add(a.ItemID);
                }
            }
            return hash.Value;
        }

        public override string ToString()
        {
            return Name + " - union type with " + ItemsCount + " items";
        }
    }
}
