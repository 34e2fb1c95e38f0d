/*
 * Gives the type system a void type and a value of it that holds no data. VoidType.instantiate and
 * VoidInstance.clone both return the static VoidInstance.Instance, and every read, write, parse
 * and render on it does nothing, so a void value adds nothing to text or binary output. VoidType
 * reports fixed names, and its setters discard what they are given.
 */
using Tormeno.Net.Libs;
using Tormeno.UDDB.Libs;

namespace Tormeno.Net.Desc
{
    public class VoidType : iVoid
    {
        private Hash hash = new Hash();

        public VoidType() {
            Attributes = new UDDB.AttributeList();
        }

        public VoidType(UDDB.VoidType t) {
            Attributes = new UDDB.AttributeList();
            UDDBStuff.copyFrom(this, t);
        }

        /// <summary>
        /// Every instantiation returns the one shared VoidInstance.
        /// </summary>
        public Instance instantiate() { return VoidInstance.Instance; }

        public string Units { get { return string.Empty; } set { } }

        public iType SuperType { get { return null; } }

        public bool Polymorphous { get { return false; } }
        public eMetaType MetaType { get { return eMetaType.Void; } }

        /// <summary>
        /// Any type whose meta type is Void counts as equal.
        /// </summary>
        public bool DuckEqual(iType o) { return o.MetaType == eMetaType.Void; }

        public int ID { get; set; }
        public string Name { get { return "void"; } set { } }
        public string Title { get { return "void"; } set { } }
        public string Text { get { return "void type"; } set { } }
        public UDDB.AttributeList Attributes { get; set; }

        public ulong getTypeHash() {
            // Computed on the first call while the hash is still zero, then returned from the
            // field.
            if (hash.isZero)
                TypeStuff.__calcHash(this, hash);
            return hash.Value;
        }

        public override string ToString() { return Name + " - void type"; }
    }

    public class VoidInstance : Instance
    {
        public VoidInstance() { }

        public override iType Class { get { return Type; } }

        /// <summary>
        /// Always reads null and ignores writes.
        /// </summary>
        public override dynamic Value { get { return null; } set { } }

        public override void parse(string value) { }

        public override void render(StringStream dest) { }

        public override void resetToDefault() { }

        public override void save(SerialStream st) { }

        public override void load(SerialStream st) { }

        public override bool update(SerialStream st) { return false; }

        public override void save(StringStream st) { }

        public override void load(StringStream st) { }

        /// <summary>
        /// Any VoidInstance equals any other, shared or separately constructed.
        /// </summary>
        public override bool Equals(Instance other) { return (other is VoidInstance); }

        /// <summary>
        /// Cloning returns the shared instance instead of a copy.
        /// </summary>
        public override Instance clone() { return Instance; }

        public override string ToString() { return "void"; }

        protected override int InternalGetHashCode() { return 0; }

        public override bool observe(iInstanceObserver observator) {
            return observator._void();
        }

        /// <summary>
        /// Static fields initialise in textual order, so Type exists before Instance is built;
        /// Class returns it.
        /// </summary>
        static VoidType Type = new VoidType();
        public static VoidInstance Instance = new VoidInstance();
    }
}
