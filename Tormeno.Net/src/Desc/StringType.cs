/*
 * Describes a string type by its Length, a FixedLength flag, a Default and Units, and produces
 * StringInstance values through instantiate. The second constructor takes its fields from a
 * UDDB.StringType, treating a nonzero length as fixed. DuckEqual compares types by length settings
 * alone, and the type hash is cached after its first computation.
 */
using System;

using Tormeno.Net.Libs;

using Tormeno.UDDB;

namespace Tormeno.Net.Desc
{
    public class StringType : iStringType, iMeasurable
    {
        Hash hash = new Hash();
        public StringType()
        {
            this.Attributes = new AttributeList();
            // Length 0 with FixedLength false marks a string of variable length.
            this.Length = 0;
            this.FixedLength = false;
            this.Default = string.Empty;
        }
        public StringType(UDDB.StringType t)
        {
            this.Attributes = new AttributeList();
            UDDBStuff.copyFrom(this, t);
            this.Length = t.Length;
            // Derived from the source: Length 0 means variable length, and any other value means
            // fixed.
            this.FixedLength = t.Length != 0;
            this.Units = t.Unit;
            // A null default from the source becomes an empty string.
            this.Default = t.Default ?? string.Empty;
        }
        public int Length
        {
            get;
            set;
        }
        public bool FixedLength
        {
            get;
            set;
        }
        public string Default
        {
            get;
            set;
        }
        public Instance instantiate()
        {
            return new StringInstance(this);
        }
        public string Units
        {
            get;
            set;
        }
        public iType SuperType { get { return null; } }
        public bool Polymorphous { get { return false; } }
        public eMetaType MetaType { get { return eMetaType.String; } }
        public AttributeList Attributes { get; set; }
        public bool DuckEqual(iType o)
        {
            iStringType f = o as iStringType;
            if (f == null)
                return false;
            // Name, Units and Default play no part in this comparison.
            return f.FixedLength == FixedLength && f.Length == Length;
        }
        public int ID { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public ulong getTypeHash()
        {
            if (hash.isZero)
            {
                TypeStuff.__calcHash(this, hash);
                // Only Length is added here; FixedLength and Default do not affect the hash, which
                // stays cached once it is nonzero.
                hash.add(this.Length);
            }
            return hash.Value;
        }
        public override string ToString()
        {
            return this.Name + " - string type" + (this.FixedLength ? ", fixed length:" + this.Length : string.Empty);
        }
    }
}
