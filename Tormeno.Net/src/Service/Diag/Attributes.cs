/*
 * Reads the named bits of a bitfield type description into a list of attribute items, keeps sets
 * of those attributes as a 32-bit mask, and packs a channel and attribute filter into one 64-bit
 * value. Attributes takes its bitfield either directly or from a device library lookup, then fills
 * its item list once in init. AttrSet holds one Attributes and turns names, items or raw ids into
 * bit shifts on BitSet; its Items are worked out from BitSet each time they are enumerated.
 */
namespace Tormeno.Net.Service.Diag
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Desc;
    using Libs;
    using UDDB;
    using BitfieldType = Tormeno.Net.Desc.BitfieldType;


    public class Attributes
    {
        /// <summary>
        /// Uses the device attribute bitfield; for an unknown VID it falls back to the Attr type of
        /// the DIAG interface on AbstractDevice, and throws if that cannot be found.
        /// </summary>
        public      Attributes(Library lib, int vid)
        {
            var dev = lib.getDevice(vid);
            if (dev != null)
                Description = dev.AttrBitfieldType;
            else {
                var defLibraryDevice = lib.DeviceLibrary.getDevice(WellKnownStuff.getDeviceVid(WellKnownDevice.AbstractDevice));
                if(defLibraryDevice == null)
                    throw new Exception("Не найдено описание AbstractDevice в библиотеке устройств");

                var diagLibraryInterface = defLibraryDevice.getInterface(WellKnownStuff.getInterfaceID(WellKnownInterface.Diag));

                if(diagLibraryInterface == null)
                    throw new Exception("Не найдено описание интерфейса DIAG в библиотеке устройств");

                Description = diagLibraryInterface.Types.getItem("Attr") as BitfieldType;
                if(Description == null)
                    throw new Exception("Не найдено описание типа Attr в интерфейсе DIAG");
            }

            // init reads Description.BitfieldItems, so it runs only after Description is assigned;
            // both constructors end with it, and items is filled once per instance.
            init();


        }

        public Attributes(BitfieldType bf)
        {
            Description = bf;
            init();
        }

        public BitfieldType Description {
            get;
            private set;
        }

        public class Item : Entity
        {
            public Item(Attributes attr, BitfieldTypeItem item):base(item)
            {
                Attributes = attr;
                Description = item;
                // The item ID is the bit offset in the attribute word, which AttrSet uses as a
                // shift count.
                ID = item.Offset;
            }

            public Attributes Attributes {
                get;
                private set;
            }

            public BitfieldTypeItem Description {
                get;
                private set;
            }

            public int ID {
                get; private set;
            }
        }

        /// <summary>
        /// Items keep the order of Description.BitfieldItems, and no shown method changes the list
        /// after init.
        /// </summary>
        private List<Item> items = new List<Item>();
        public IEnumerable<Item> Items {
            get { return items; }
        }

        public Item getItem(string name)
        {
            // Returns the first item with a matching Name, or null; set(string) turns that null
            // into an ArgumentException.
            return items.FirstOrDefault(it => it.Name == name);
        }

        public Item getItem(int id)
        {
            // Matches on bit offset and returns the first item with that offset, or null if none
            // has it.
            return items.FirstOrDefault(it => it.ID == id);
        }

        public int Count {
            get { return items.Count; }
        }

        private void init()
        {
            foreach (var bitem in Description.BitfieldItems) {
                items.Add(new Item(this, bitem));
            }
        }
    }

    public class AttrSet
    {
        public      AttrSet(Attributes attr)
        {
            Attr = attr;
            BitSet = 0;
        }

        public Attributes Attr {
            get;
        }

        /// <summary>
        /// The public setter takes any raw mask, including bits that no item names; the Items
        /// enumeration skips such bits.
        /// </summary>
        public uint BitSet {
            get; set;
        }

        public void add(Attributes.Item it)
        {
            set(it, true);
        }

        public void add(string attr_name)
        {
            set(attr_name, true);
        }

        public void add(int id)
        {
            set(id, true);
        }

        public void remove(Attributes.Item it)
        {
            set(it, false);
        }

        public void remove(string attr_name)
        {
            set(attr_name, false);
        }

        public void remove(int id)
        {
            set(id, false);
        }

        /// <summary>
        /// BitSet is 32 bits wide and C# masks uint shift counts to 5 bits, so offset 33 sets bit
        /// 1.
        /// </summary>
        public void set(Attributes.Item it, bool v)
        {
            if (v)
                BitSet |= (uint)1 << it.ID;
            else
                BitSet &= ~((uint)1 << it.ID);
        }

        public void set(string attr_name, bool v)
        {
            var it = Attr.getItem(attr_name);

            if (it == null)
                throw new ArgumentException("У нас нет атрибута с именем " + attr_name);

            set(it, v);
        }

        public void set(int id, bool v)
        {
            // The raw bit number is not checked against Attr, so any id changes a bit, masked to 5
            // bits like the item overload; set(3, true) on an empty set gives 8.
            if (v)
                BitSet |= (uint)1 << id;
            else
                BitSet &= ~((uint)1 << id);
        }

        public void clear()
        {
            BitSet = 0;
        }

        /// <summary>
        /// Bits are only ORed in, so bits set earlier that no item covers stay set.
        /// </summary>
        public void setAll()
        {
            foreach (var it in Attr.Items) {
                set(it, true);
            }
        }

        public bool contains(Attributes.Item it)
        {
            // With BitSet 0b1010 and item ID 1, the shift gives 0b101, and masking with 1 leaves
            // 1, so the item counts as contained.
            return ((BitSet >> it.ID) & ((uint)1)) != 0;
        }

        public IEnumerable<Attributes.Item> Items {
            get {
                // Runs lazily, so it reflects BitSet at enumeration time, in the order of
                // Attr.Items.
                foreach (var it in Attr.Items) {
                    if (contains(it))
                        yield return it;
                }
            }
        }
    }

    public class Filter: iFilter
    {
        public uint ChannelsMap {
            get; set;
        }

        public ushort AttributesInclude {
            get; set;
        }

        public ushort AttributesExclude {
            get; set;
        }
    }

    public static class FilterExtension
    {
        /// <summary>
        /// Layout is channel mask in bits 0-31, include attributes in bits 32-47, exclude
        /// attributes in bits 48-63. A null filter gives all channels, all include bits and no
        /// exclude bits.
        /// </summary>
        public static long asBinary(this iFilter filter)
        {
            if (filter == null)
                return 0xffffffffffff;

            // ChannelsMap is a uint, so it widens with zero bits above 31 and leaves the attribute
            // fields untouched; channels 0x3, include 0x1 and exclude 0x2 give 0x0002000100000003.
            return filter.ChannelsMap | ((long)filter.AttributesInclude << 32) | ((long)filter.AttributesExclude << 48);
        }
    }
}
