/*
 * Abstract base for data types that holds the name, meta type, binary type and descriptive text.
 * Each subclass must create, load and save its own values.
 */
namespace TELSAVEL.Net.Services.Probe.Data
{
    using Tormeno.Net.Desc;
    using Tormeno.Net.Libs;
    using TELSAVEL.Net.Services.Probe.Lib;

    public abstract class Type : iHashable
    {
        protected Type(string name, eMetaType mt, eBinaryType bt)
        {
            BinaryType = bt;
            MetaType = mt;
            Name = name;
        }

        public string Name { get; private set; }
        public eBinaryType BinaryType { get; private set; }
        public eMetaType MetaType { get; private set; }
        public string Title { get; set; }
        public string Desc { get; set; }

        public abstract iValue makeInstance();
        public abstract iValue load(SerialStream st);
        public abstract void save(SerialStream st, iValue v);

        protected Hash af = new Hash();
        /// <summary>
        /// The hash is built on the first call, while it is still zero, from meta type, binary
        /// type, name, title and description. After that the stored hash is returned, so later
        /// changes to Title or Desc are not reflected in it.
        /// </summary>
        public virtual Hash getHash()
        {
            if (af.isZero)
            {
                af.add((byte)MetaType);
                af.add((byte)BinaryType);
                af.add(Name);
                af.add(Title);
                af.add(Desc);
            }
            return af;
        }
    }
}
