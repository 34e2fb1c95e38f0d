/*
 * Represents a device whose interfaces sit in a 256-slot array indexed by interface ID and are
 * built lazily from the database description on first lookup. The UDDB-based constructor copies
 * the entity fields plus VID, DID and CID. A device made without a description only knows the
 * interfaces added through addInterface. DeviceExtension resolves type names of one to three
 * dot-separated parts on any iDevice.
 */
using System;
using System.Collections.Generic;
using Tormeno.UDDB;

namespace Tormeno.Net.Desc
{
    public class Device : iDevice, iEntity
    {
        private iDeviceLibrary host;
        private iInterface[] ilist;

        public Device(iDeviceLibrary lib)
        {
            this.host = lib;
            this.Library = lib;
            this.Description = null;
            this.Attributes = new AttributeList();
            this.ilist = new iInterface[256];
        }

        public Device(iDeviceLibrary lib, UDDB.Device o) : this(lib)
        {
            this.Description = o;
            (this as iEntity).copyFrom(o);
            this.VID = o.VID;
            this.DID = o.DID;
            this.CID = o.CID;
        }

        public UDDB.Device Description { get; private set; }

        /// <summary>
        /// Stores the interface at its own ID, replacing any earlier one there; an ID outside 0–255
        /// throws IndexOutOfRangeException.
        /// </summary>
        public void addInterface(iInterface ifc)
        {
            this.ilist[ifc.ID] = ifc;
        }

        public iDeviceLibrary Library
        {
            get; set;
        }

        /// <summary>
        /// A filled slot is returned first. Otherwise the description's interface is wrapped in
        /// Interface and cached; null comes back when the ID is unknown or there is no description.
        /// </summary>
        public iInterface getInterface(int id)
        {
            if (this.ilist[id] != null) return this.ilist[id];
            if (this.Description == null) return null;
            var i = this.Description.getInterface(id);
            if (i == null) return null;
            this.ilist[id] = new Interface(i);
            return this.ilist[id];
        }

        /// <summary>
        /// Searches only interfaces already built before falling back to the description, and
        /// stores a new one under the low byte of its ID.
        /// </summary>
        public iInterface getInterface(string name)
        {
            for (int i = 0; i < 256; i++)
                if (this.ilist[i] != null && this.ilist[i].Name == name) return this.ilist[i];
            if (this.Description == null) return null;
            var _i = this.Description.getInterface(name);
            if (_i == null) return null;
            this.ilist[_i.ID & 0xff] = new Interface(_i);
            return this.ilist[_i.ID & 0xff];
        }

        /// <summary>
        /// Enumeration calls getInterface for every ID, so it builds every interface the
        /// description has; startLateBinding relies on this to bind all of them.
        /// </summary>
        public IEnumerable<iInterface> Interfaces
        {
            get
            {
                for (int i = 0; i < 256; i++) {
                    var ifc = this.getInterface(i);
                    if (ifc != null) yield return ifc;
                }
            }
        }

        public int VID
        {
            get;
            set;
        }

        public int CID
        {
            get;
            set;
        }

        public int DID
        {
            get;
            set;
        }

        public int ID
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public string Title
        {
            get;
            set;
        }

        public string Text
        {
            get;
            set;
        }

        public AttributeList Attributes
        {
            get;
            set;
        }

        public bool startLateBinding()
        {
            foreach (var ifc in this.Interfaces)
                ifc.lateBinding(this);
            return true;
        }


    }

    public static class DeviceExtension
    {
        public static iType getType(this iDevice self, string interface_name, string type_name)
        {
            iInterface ifc = null;
            if (interface_name == null)
                ifc = self.getInterface(WellKnownStuff.getInterfaceID(WellKnownInterface.Private));
            else
                ifc = self.getInterface(interface_name);
            if (ifc == null)
                return null;
            return ifc.Types.getItem(type_name);
        }

        /// <summary>
        /// "X" is looked up in the private interface and "I.X" in interface I. "D.I.X" is looked up
        /// only when D equals this device's name; any other number of parts yields null.
        /// </summary>
        public static iType getType(this iDevice self, string full_name)
        {
            var toks = full_name.Split('.');
            if (toks.Length == 1) {
                return self.getType(null, toks[0]);
            } else if (toks.Length == 2) {
                return self.getType(toks[0], toks[1]);
            } else if (toks.Length == 3) {
                if (toks[0] != self.Name) return null;
                return self.getType(toks[1], toks[2]);
            } else
                return null;
        }
    }
}
