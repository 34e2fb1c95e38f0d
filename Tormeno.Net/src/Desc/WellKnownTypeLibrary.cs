/*
 * Finds types in a device library that carry the Public.WellKnownType attribute and indexes them
 * under a global key of device VID * 256 plus the attribute's 0–255 argument. The scan runs
 * lazily: getType rescans while RescanRequest is set (it is true after construction), feeding
 * DatabaseScanner an Observer that tracks the current device and interface and checks each type.
 * Rule failures are collected as WellKnownTypeException objects during the scan, and getType
 * throws the first one.
 */
using Tormeno.UDDB;
using Tormeno.UDDB.Libs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Tormeno.Net.Desc
{
    public class WellKnownTypeLibrary
    {
        private iDeviceLibrary library;

        private Observer observer = new Observer();

        public static readonly UDDB.Attribute WellKnownTypeAttribute = new UDDB.Attribute("Public", "WellKnownType", 0);

        public WellKnownTypeLibrary(iDeviceLibrary lib)
        {
            this.library = lib;
            this.RescanRequest = true;
        }

        public bool RescanRequest { get; set; }

        /// <summary>
        /// Scans the library passed in, which may differ from the constructor's, then clears
        /// RescanRequest so later getType calls reuse the result.
        /// </summary>
        public void reload(iDeviceLibrary lib)
        {
            DatabaseScanner.rescan(lib, observer);
            this.RescanRequest = false;
        }

        /// <summary>
        /// The id is matched against the combined key as it is. With an id of 0–255, only types of
        /// a device with VID 0 are found, while 3 * 256 + 5 = 773 finds local id 5 on device 3.
        /// Returns null when nothing matches.
        /// </summary>
        public GlobalType getType(int id)
        {
            if (this.RescanRequest)
                this.reload(this.library);
            if (this.observer.exceptions.Count > 0) throw this.observer.exceptions[0];
            GlobalType ret = null;
            this.observer.types_map.TryGetValue(id, out ret);
            return ret;
        }

        /// <summary>
        /// Builds the combined key itself; for example, vid 3 and id 5 give 773.
        /// </summary>
        public GlobalType getType(int id, int vid)
        {
            if (this.RescanRequest)
                this.reload(this.library);
            if (this.observer.exceptions.Count > 0) throw this.observer.exceptions[0];
            GlobalType ret = null;
            this.observer.types_map.TryGetValue((vid * 256 + id), out ret);
            return ret;
        }

        /// <summary>
        /// Types and Exceptions never trigger a scan, so they stay empty until the first getType or
        /// reload.
        /// </summary>
        public IEnumerable<GlobalType> Types
        {
            get { return this.observer.types_map.Values; }
        }

        public IEnumerable<WellKnownTypeException> Exceptions
        {
            get { return this.observer.exceptions; }
        }

        public class WellKnownTypeException : Exception
        {
            public WellKnownTypeException(iDevice d, iInterface i, iType t, string msg) : base(msg)
            {
                this.Device = d;
                this.Interface = i;
                this.Type = t;
            }
            public iDevice Device { get; set; }
            public iInterface Interface { get; set; }
            public iType Type { get; set; }
            /// <summary>
            /// Produces the message followed by the Device.Interface.Type names.
            /// </summary>
            public override string ToString()
            {
                var sb = new StringBuilder();
                sb.Append(this.Message).Append(" - ").Append(this.Device.Name).Append('.').Append(this.Interface.Name).Append('.').Append(this.Type.Name);
                return sb.ToString();
            }
        }

        internal class Observer : iDatabaseVisitor
        {
            public Dictionary<int, GlobalType> types_map = new Dictionary<int, GlobalType>(256);
            public List<WellKnownTypeException> exceptions = new List<WellKnownTypeException>();

            private iDevice cdev;
            private iInterface cifc;

            public Observer()
            {
            }

            /// <summary>
            /// Empties both collections so that a pass starting here holds no results from an
            /// earlier pass.
            /// </summary>
            public void begin()
            {
                this.types_map.Clear();
                this.exceptions.Clear();
            }

            /// <summary>
            /// Types without the attribute are skipped silently. A wrong argument count, a
            /// non-integer argument, a value outside 0–255 or a key already taken records an
            /// exception and skips the type, so the first type registered under a key keeps it.
            /// </summary>
            public void visit(iType t)
            {
                var attr = t.Attributes[WellKnownTypeLibrary.WellKnownTypeAttribute.Prefix, WellKnownTypeLibrary.WellKnownTypeAttribute.Name];
                if (attr == null)
                    return;
                if (attr.ArgsCount != 1) {
                    exceptions.Add(new WellKnownTypeException(this.cdev, this.cifc, t, "Число аргументов для атрибута " + WellKnownTypeAttribute.Name + " не равно одному. attr:" + attr.ToString()));
                    return;
                }
                int id;
                if (!int.TryParse(attr.getArg(0).Value, out id)) {
                    exceptions.Add(new WellKnownTypeException(this.cdev, this.cifc, t, "Аргумент для атрибута " + WellKnownTypeAttribute.Name + " должен быть целым числом. attr:" + attr.ToString()));
                    return;
                }
                if (id < 0 || id > 255) {
                    exceptions.Add(new WellKnownTypeException(this.cdev, this.cifc, t, "Аргумент для атрибута " + WellKnownTypeAttribute.Name + " должен быть числом в диапазоне [0, 255]. attr:" + attr.ToString()));
                    return;
                }
                // Adding the device VID keeps equal local ids on different devices apart;
                // GlobalType keeps only the low byte, which is the local id.
                id = this.cdev.VID * 256 + id;
                GlobalType s;
                if (types_map.TryGetValue(id, out s)) {
                    exceptions.Add(new WellKnownTypeException(this.cdev, this.cifc, t, "Неуникальный ID для атрибута " + WellKnownTypeAttribute.Name + ", тип с таким же id - " + s.ToString()));
                    return;
                }
                types_map.Add(id, new GlobalType(this.cdev, this.cifc, t, id & 0xff));

            }

            public void complete()
            {
            }

            public bool visit(iDevice dev)
            {
                this.cdev = dev;
                return true;
            }

            public bool visit(iInterface ifc)
            {
                this.cifc = ifc;
                return true;
            }

            public void visit(iMethod mtd)
            {
            }

            public void visit(iProperty prop)
            {
            }

            public void visit(iEvent eve)
            {
            }

            public void visit(iDefine t)
            {
            }
        }


        public class GlobalType
        {
            public GlobalType(iDevice dev, iInterface ifc, iType type, int id)
            {
                this.Device = dev;
                this.Interface = ifc;
                this.Type = type;
                this.ID = id;
            }

            public int ID { get; private set; }

            public iDevice Device { get; private set; }
            public iInterface Interface { get; private set; }
            public iType Type { get; private set; }

            public override string ToString()
            {
                var sb = new StringBuilder();
                sb.Append(this.Device.Name).Append('.').Append(this.Interface.Name).Append('.').Append(this.Type.Name).Append(" global id=").Append(this.ID);
                return sb.ToString();
            }
        }
    }
}
