/*
 * Holds the devices loaded from a UDDB database, keyed by VID, and answers lookups of devices,
 * interfaces and their methods, properties, events and defines. Devices missing from the map are
 * requested from the optional DeviceResolver and added when new. VID 0 returns the abstract
 * device, which is looked up under the well-known abstract-device VID or else assembled from every
 * database interface. The library also hands out iDataFactory objects per interface ID, kept in
 * two 256-slot arrays.
 */
using System;
using System.Collections.Generic;
using Tormeno.UDDB;

namespace Tormeno.Net.Desc
{
    public static class UDDBStuff
    {
        /// <summary>
        /// Copies ID, name, title and description text. Attributes are copied only when the source
        /// has some, creating the target list if needed; otherwise the target's list is left
        /// untouched.
        /// </summary>
        public static void copyFrom(this iEntity self, UDDB.Object obj)
        {
            self.ID = obj.ID;
            self.Name = obj.Name;
            self.Title = obj.Title;
            self.Text = obj.Desc;
            if (obj.Attr != null) {
                if (self.Attributes == null)
                    self.Attributes = new Tormeno.UDDB.AttributeList();
                self.Attributes.copyFrom(obj.Attr);
            }
        }
        public static void copyFrom(this iEntity self, iEntity obj)
        {
            self.ID = obj.ID;
            self.Name = obj.Name;
            self.Title = obj.Title;
            self.Text = obj.Text;
            if (obj.Attributes != null) {
                if (self.Attributes == null)
                    self.Attributes = new Tormeno.UDDB.AttributeList();
                self.Attributes.copyFrom(obj.Attributes);
            }
        }
    }

    public class DeviceLibrary : iDeviceLibrary
    {
        /// <summary>
        /// Keyed by VID, so a second device with an existing VID makes Dictionary.Add throw
        /// ArgumentException.
        /// </summary>
        private Dictionary<int, iDevice> dev_list;
        /// <summary>
        /// Both arrays are indexed by interface ID, so IDs must lie in 0–255.
        /// </summary>
        private iDataFactory[] specificFactories;
        private iDataFactory[] slowFactories;
        private iDevice abstract_device;

        public DeviceLibrary()
        {
            this.UDDB = null;
            this.dev_list = new Dictionary<int, iDevice>();
            this.specificFactories = new iDataFactory[256];
            this.slowFactories = new iDataFactory[256];
        }

        public DeviceLibrary(iUDDB db) : this()
        {
            this.UDDB = db;
            // Late binding runs once every device has been added, so references between devices
            // in the database resolve regardless of their order.
            var added = new List<Device>();
            foreach (var d in this.UDDB.enumDevices) {
                var device = new Device(this, d);
                this._add(device);
                added.Add(device);
            }
            foreach (var dev in added) {
                dev.startLateBinding();
            }
            this.abstract_device = this.getDevice(WellKnownStuff.getDeviceVid(WellKnownDevice.AbstractDevice));
            if (this.abstract_device == null) {
                this.abstract_device = new Device(this);
                foreach (var i in this.UDDB.enumInterface) {
                    this.abstract_device.addInterface(new Interface(i));
                }
                this.abstract_device.startLateBinding();
            }
        }

        /**
        * Перебрать все интерфейсы, которые недоступны из-за неразрешенных связей.
        * Observer принимает на вход устройство, интерфейс, из-за которого произошла ошибка и исключение.
        */
        public void observeLoadException(Action<iDevice, iInterface, Exception> observer)
        {
            foreach (var d in this.dev_list) {
                // Enumerating Interfaces builds every interface of the device, so each interface
                // exists before its exception log is read.
                foreach (var i in d.Value.Interfaces) {
                    foreach (var e in i.ExceptionLog.Exceptions) {
                        observer.Invoke(d.Value, i, e);
                    }
                }
            }
        }

        public void add(iDevice dev)
        {
            if (dev == null) throw new ArgumentNullException("dev");
            this._add(dev);
        }

        public ExternalDeviceResolver DeviceResolver { get; set; }

        public iUDDB UDDB
        {
            get; private set;
        }

        public IEnumerable<iDevice> Devices
        {
            get { return this.dev_list.Values; }
        }

        public int DeviceCount
        {
            get { return this.dev_list.Count; }
        }

        public iDevice getDevice(int vid)
        {
            iDevice d = null;
            // VID 0 returns the abstract device without consulting dev_list; any other unknown VID
            // goes to the resolver, which gives null when none is set.
            if (vid == 0)
                return this.abstract_device;
            if (this.dev_list.TryGetValue(vid, out d))
                return d;
            else
                return this.resolve(vid, null);
        }

        public iDevice getDevice(string name)
        {
            foreach (iDevice d in this.dev_list.Values) {
                if (d.Name == name) return d;
            }
            // The VID -1 tells resolve that the lookup was by name.
            return this.resolve(-1, name);
        }

        public iInterface getInterface(int vid, int interfaceId)
        {
            var dev = this.getDevice(vid);
            if (dev == null) return null;
            return dev.getInterface(interfaceId);
        }

        public iInterface getInterface(int vid, string interfaceName)
        {
            var dev = this.getDevice(vid);
            if (dev == null) return null;
            return dev.getInterface(interfaceName);
        }

        public iMethod getMethod(int vid, int iid, int eid)
        {
            // The as cast yields null when the element found for the command kind is not a method;
            // getProperty and getEvent rely on the same cast.
            return this.getElement(vid, iid, Net.Pkt.eURBCommand.Call, eid) as iMethod;
        }

        public iProperty getProperty(int vid, int iid, int eid)
        {
            return this.getElement(vid, iid, Net.Pkt.eURBCommand.Get, eid) as iProperty;
        }

        public iEvent getEvent(int vid, int iid, int eid)
        {
            return this.getElement(vid, iid, Net.Pkt.eURBCommand.Event, eid) as iEvent;
        }

        public iDefine getDefine(int vid, int iid, int eid)
        {
            var dev = this.getDevice(vid);
            if (dev == null) return null;
            var ifc = dev.getInterface(iid);
            if (ifc == null) return null;
            return ifc.Defines.getItem(eid);
        }

        public iElement getElement(int vid, int iid, Net.Pkt.eURBCommand cmd, int eid)
        {
            var dev = this.getDevice(vid);
            if (dev == null) return null;
            var ifc = dev.getInterface(iid);
            if (ifc == null) return null;
            return ifc.getElement(cmd, eid);
        }

        /// <summary>
        /// Returns a specific factory if getDataFactory already made one; otherwise it creates one
        /// InterfaceDataFactory per ID once and reuses it.
        /// </summary>
        public iDataFactory getCommonDataFactory(int interface_id)
        {
            if (this.specificFactories[interface_id] != null)
                return this.specificFactories[interface_id];
            if (this.slowFactories[interface_id] != null)
                return this.slowFactories[interface_id];
            this.slowFactories[interface_id] = new InterfaceDataFactory(this, interface_id);
            return this.slowFactories[interface_id];
        }

        public iDataFactory getDataFactory(int interface_id)
        {
            // ID 255 always gets a new, uncached InterfaceDataFactory. Other IDs are looked up on
            // the abstract device: an unknown interface gives null, and a non-specific one gets a
            // new PublicInterfaceDataFactory on every call, whose cache lasts only as long as the
            // caller keeps it. A specific interface gets one SpecificPublicInterfaceDataFactory
            // that is stored and reused.
            if (interface_id == 255)
                return new InterfaceDataFactory(this, interface_id);
            if (this.specificFactories[interface_id] != null)
                return this.specificFactories[interface_id];
            var iface = this.getInterface(0, interface_id);
            if (iface == null) return null;
            if (!iface.SpecificInterface)
                return new PublicInterfaceDataFactory(interface_id, this);
            else {
                this.specificFactories[interface_id] = new SpecificPublicInterfaceDataFactory(interface_id, this);
                return this.specificFactories[interface_id];
            }
        }

        private iDevice resolve(int vid, string name)
        {
            if (this.DeviceResolver == null) return null;
            var d = this.DeviceResolver.Invoke(this, vid, name);
            if (d == null) return null;
            // A device found by name is returned without being added if its VID is already
            // present; one found by VID is returned without being added if a device of the same
            // name is present. Otherwise add stores it and throws if its VID is already taken.
            if (vid < 0) {
                if (this.dev_list.ContainsKey(d.VID)) return d;
            } else {
                foreach (var _d in this.dev_list.Values) {
                    if (_d.Name == d.Name) return d;
                }
            }

            this.add(d);
            return d;
        }

        private void _add(iDevice dev)
        {
            this.dev_list.Add(dev.VID, dev);
            // Ties the device to this library, including devices that came from the resolver.
            dev.Library = this;
        }


    }
}
