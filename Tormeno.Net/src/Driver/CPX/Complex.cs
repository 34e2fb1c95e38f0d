/*
 * Keeps a complex's CID together with its Units and Param and moves them to and from description
 * instances. load and save choose which part to read or write from the instance's class name:
 * Items, Param or Complex. copyFrom clears before copying, but load does not. TypeOfCpxItemPattern
 * describes the item array whose dir, vid, kit and name fields the instance constructor reads.
 */
using System;
using Tormeno.Net.Desc;
using Tormeno.Net.Desc.Profile;
using Tormeno.Net.FrontEnd;

namespace Tormeno.Net.Driver.CPX
{
    public class Complex
    {
        public Complex()
        {
            Units = new Units();
            Param = new Param();
            clear();
        }

        /// <summary>
        /// Expects inst to be an ArrayInstance. Each element becomes a Units.Item appended in array
        /// order, with kit converted through int into eKit.
        /// </summary>
        public Complex(int cid, Instance inst)
        {
            Units = new Units();
            Param = new Param();
            clear();
            CID = cid;

            ArrayInstance arr = inst as ArrayInstance;
            for (int i = 0; i < arr.ItemsCount; i++)
            {
                Instance item = arr.getItem(i);
                Units.Item k = new Units.Item() { Direction = item.Value.dir, Kit = (eKit)(int)item.Value.kit, VID = (int)item.Value.vid, Title = item.Value.name };
                Units.add(k);
            }
        }

        public int CID { get; set; }
        public Param Param { get; private set; }
        public Units Units { get; private set; }

        // interface
        public void copyFrom(Complex o)
        {
            clear();
            CID = o.CID;
            Param.copyFrom(o.Param);
            Units.copyFrom(o.Units);
        }

        public void clear()
        {
            CID = 0;
            Units.clear();
            Param.clear();
        }

        /// <summary>
        /// An Items or Param instance fills only that part. A Complex instance sets CID, loads
        /// units from its items child and loads param from its param value. Any other class name
        /// throws InstanceException.
        /// </summary>
        public void load(Instance v)
        {
            if (v.Class.Name == "Items")
            {
                Units.load(v);
                return;
            }

            if (v.Class.Name == "Param")
            {
                Param.load(v);
                return;
            }

            if (v.Class.Name == "Complex")
            {
                CID = v.Value.cid;
                Units.load(v.getItem("items"));
                Param.load(v.Value.param);
                return;
            }

            throw new InstanceException("Неизвестный тип инстанса для объекта Complex");
        }

        /// <summary>
        /// Mirrors load, writing into the instance under the same class-name rules and throwing for
        /// any other name.
        /// </summary>
        public void save(Instance v)
        {
            if (v.Class.Name == "Items")
            {
                Units.save(v);
                return;
            }
            if (v.Class.Name == "Param")
            {
                Param.save(v);
                return;
            }

            if (v.Class.Name == "Complex")
            {
                v.Value.cid = CID;
                Units.save(v.getItem("items"));
                Param.save(v.Value.param);
                return;
            }

            throw new InstanceException("Неизвестный тип инстанса для объекта Complex");
        }
    }

    /// <summary>
    /// Variable-length array type whose items are structs of dir (u8), vid (u16), kit (u8) and name
    /// (string). The titles give dir as 0 to 15 and kit as 0, 1 or 2.
    /// </summary>
    class TypeOfCpxItemPattern : ArrayType
    {
        public TypeOfCpxItemPattern()
            :base()
        {
            Name = "CpxItemArray";
            FixedLength = false;
            ItemType = new CpxItem();
            Title = "Набор элементов комплекса";
        }

        class CpxItem : StructType
        {
            public CpxItem()
            {
                Name = "Item"; Title = "Элемент комплекса";
                addItem(new StructTypeItem("dir", Types.u8) { Title = "Item direction, [0,15]" });
                addItem(new StructTypeItem("vid", Types.u16) { Title = "Item device VID" });
                addItem(new StructTypeItem("kit", Types.u8) { Title = "Item kit, {0,1,2}" });
                addItem(new StructTypeItem("name", Types.String) { Title = "Device name" });
            }
        }
    }
}
