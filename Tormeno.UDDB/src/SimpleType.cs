/*
 * Describes a type with a fixed byte size and no base type or items, whose bit size is eight times
 * its byte size. Equality also requires the same size and unit. save and load put the size after
 * the base Type's data, in the same order.
 */
namespace Tormeno.UDDB
{
    using Libs;

    public abstract class SimpleType : Type
    {
        protected int
            size;

        public SimpleType() :
            base()
        {
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        public override bool Equals(Type t)
        {
            SimpleType st = t as SimpleType;
            if(st == null)
                return false;
            if(size != st.size || unit != st.unit)
                return false;
            return base.Equals(t);
        }
        public override void copyFrom(Type base_type)
        {
            // The cast throws InvalidCastException if base_type is not a SimpleType.
            SimpleType to = (SimpleType)base_type;
            base.copyFrom(to);
            size = to.size;
            unit = to.unit;
        }
    //Type interface---
        public override Tormeno.UDDB.Type BaseType { get { return null; } }
        public override int ItemCount { get { return 0; } }
        public override int Bytesize { get { return size; } }
        public override int Bitsize { get { return size << 3; } }
    //Type interface---

        public override void save(XWriteStream st)
        {
            base.save(st);
            StreamStuff.push(st.Node.Data, size);
        }
        public override void load(XReadStream st)
        {
            // Base data must be read before the size, to mirror the order in save.
            base.load(st);
            size = StreamStuff.pop_int(st.Node.Data);
        }
    }
}
