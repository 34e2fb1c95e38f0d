/*
 * Describes a fixed-point real type: its binary Size and FractionSize, its display Precision, a
 * Default and a Min/Max range. Its check method pins values into that range and reports on which
 * side they fell, and RealInstance relies on it for every write. The second constructor takes its
 * fields from a UDDB FixedPointType. The type hash is computed once, on the first call, and then
 * cached.
 */
using Tormeno.Net.Libs;

using Tormeno.UDDB;

namespace Tormeno.Net.Desc
{
    public class RealType : iRealType, iMeasurable, iConstrain<double>
    {
        Hash hash = new Hash();
        public RealType()
        {
            this.Attributes = new AttributeList();
            // Default settings: 8-byte size, 4 fraction units, 3 display digits; the full double
            // range means check never pins a finite value.
            Size = 8;
            FractionSize = 4;
            Precision = 3;
            Default = 0.0;
            Min = double.MinValue;
            Max = double.MaxValue;
        }
        public RealType(FixedPointType t)
        {
            this.Attributes = new AttributeList();
            UDDBStuff.copyFrom(this, t);
            // Size comes from the source's byte size, and FractionSize from its Mantissa.
            Size = t.Bytesize;
            FractionSize = t.Mantissa;
            Precision = t.Precision;
            Default = t.Default;
            Min = t.Min;
            Max = t.Max;
            Units = t.Unit;
        }
        public int Size
        {
            get;
            set;
        }
        public int FractionSize
        {
            get;
            set;
        }
        public int Precision
        {
            get;
            set;
        }
        public double Default
        {
            get;
            set;
        }
        public Instance instantiate()
        {
            return new RealInstance(this);
        }
        public string Units
        {
            get;
            set;
        }
        public iType SuperType { get { return null; } }
        public bool Polymorphous { get { return false; } }
        public eMetaType MetaType { get { return eMetaType.Real; } }
        public AttributeList Attributes { get; set; }
        public bool DuckEqual(iType o)
        {
            iRealType f = o as iRealType;
            if (f == null)
                return false;
            // Only the binary layout is compared; Precision, Default, Min and Max are ignored.
            return f.Size == Size && f.FractionSize == FractionSize;
        }
        public int ID { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public double Min { get; set; }
        public double Max { get; set; }
        public int check(double value, out double saturated_value)
        {
            // Example with Min 0 and Max 10: 12 gives 10 and returns +1, -3 gives 0 and returns
            // -1, and 5 gives 5 and returns 0. NaN fails both tests and passes through with 0.
            if (value < Min)
            {
                saturated_value = Min;
                return -1;
            }
            else if (value > Max)
            {
                saturated_value = Max;
                return +1;
            }
            saturated_value = value;
            return 0;
        }
        public ulong getTypeHash()
        {
            // Computed only while the hash is zero; later changes to Size or the other fields do
            // not alter the cached value. Min, Max and Units are not part of the hash.
            if (hash.isZero)
            {
                TypeStuff.__calcHash(this, hash);
                hash.add(this.Size);
                hash.add(this.FractionSize);
                hash.add(this.Precision);
                hash.add(this.Default);
            }
            return hash.Value;
        }
        public override string ToString()
        {
            return this.Name + " - fixedpoint type, size:" + this.Size + " fraction:" + FractionSize;
        }
    }
}
