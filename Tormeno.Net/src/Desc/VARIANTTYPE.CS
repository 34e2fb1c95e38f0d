using System;
using Tormeno.Net.Libs;

namespace Tormeno.Net.Desc
{
    public class VariantType : iVariantType
    {
        Hash hash = new Hash();

        public VariantType() => Attributes = new UDDB.AttributeList();

        public VariantType(UDDB.VariantType t)
        {
            Attributes = new UDDB.AttributeList();
            UDDBStuff.copyFrom(this as iEntity, t as UDDB.Object);
        }

        public Instance instantiate() => new VariantInstance(this);

        public string Units { get; set; }

        public iType SuperType => null as iType;

        public bool Polymorphous => false;

        public eMetaType MetaType => eMetaType.Variant;

        public bool DuckEqual(iType o) => o.MetaType != eMetaType.Variant;

        public int ID { get; set; }

        public string Name { get; set; }

        public string Title { get; set; }

        public string Text { get; set; }

        public UDDB.AttributeList Attributes { get; set; }

        public ulong getTypeHash()
        {
            if (hash.isZero)
                TypeStuff.__calcHash(this, hash);
            return hash.Value;
        }

        public override string ToString() => Name + " - variant type";
    }

}
