/*
 * Builds a catalogue of global services and their actions from a device library, and resolves,
 * serializes and names action instances. The constructor loads once: services come from the
 * elements of the GlobalServiceRegistry enum on the GlobalRegistry device. A DatabaseScanner pass
 * with Observer then finds enum types that carry a ServiceActionAttribute, and addActionList turns
 * each of their elements into an action on the named service. Lookups by service and action ID
 * serve resolveAction, which ActionResolverExtension.load uses to rebuild an action from a stream
 * written by save.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Tormeno.UDDB;
using Tormeno.Net.Desc.Attribute;

namespace Tormeno.Net.Desc.Profile
    {
    public class GlobalActionLibrary : iActionResolver, iExceptionLogger<Exception>
        {
        private iDeviceLibrary db;
        private bool loaded;
        private List<GlobalServiceDescription> services = new List<GlobalServiceDescription>();

        internal class Observer : iDatabaseVisitor
            {
            /// <summary>
            /// These track the device and interface most recently visited, so visit(iType) can
            /// report which interface an enum belongs to.
            /// </summary>
            private int current_vid;
            private iInterface current_interface;
            private Action<iInterface, EnumType, ServiceActionAttribute> callback;

            public Observer(Action<iInterface, EnumType, ServiceActionAttribute> _callback)
                {
                callback = _callback;
                }

            public void begin()
                {
                }

            public void complete()
                {
                }

            public bool visit(iDevice dev)
                {
                current_vid = dev.VID;
                return true;
                }

            /// <summary>
            /// Devices with VID 0 expose all of their interfaces; other devices expose only the
            /// interface with ID 255.
            /// </summary>
            public bool visit(iInterface ifc)
                {
                current_interface = ifc;
                if (current_vid == 0) //user types
                    return true;
                return ifc.ID == 255;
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

            public void visit(iType t)
                {
                // Only enums for which a ServiceActionAttribute loads are reported; other types,
                // and enums without the attribute, are ignored.
                if (t.MetaType != eMetaType.Enum)
                    return;

                EnumType et = (EnumType)t;

                ServiceActionAttribute attr;
                if (ServiceActionAttribute.tryLoad(et, out attr) == false)
                    return;

                callback(current_interface, et, attr);
                }
            }

        public GlobalActionLibrary(iDeviceLibrary dbl)
            {
            db = dbl;
            loaded = false;
            ExceptionLog = new ExceptionLog();
            load();
            }

        public IEnumerable<GlobalServiceDescription> Services
            {
            get { return services; }
            }

        public GlobalServiceDescription getService(int id)
            {
            return services.FirstOrDefault(it => it.ID == id);
            }

        public GlobalServiceDescription getService(string name)
            {
            return services.FirstOrDefault(it => it.Name == name);
            }

        public GlobalActionDescription getAction(int service_id, int action_id)
            {
            GlobalServiceDescription svc = getService(service_id);
            if (svc == null)
                return null;

            // Returns null when either the service or the action is unknown.
            return svc.Actions.FirstOrDefault(it => it.ID == action_id);
            }

        public iGlobalAction resolveAction(int service_id, int action_id)
            {
            // The null-conditional chain yields null for an unknown service or action; otherwise
            // it returns a fresh result of instantiate().
            iGlobalAction act = services.FirstOrDefault(it => it.ID == service_id)?.
                                        Actions.FirstOrDefault(it => it.ID == action_id)?.
                                        instantiate();
            return act;
            }

        public iExceptionLog<Exception> ExceptionLog { get; private set; }

        private void load()
            {
            if (loaded)
                return;

            // A missing registry device or registry type throws before the try block, so these
            // failures leave the constructor as exceptions rather than as entries in ExceptionLog.
            iDevice gd = db.getDevice(WellKnownStuff.getDeviceVid(WellKnownDevice.GlobalRegistry));
            if (gd == null)
                throw new DescriptionDependeciesException("Не найдено устройство GlobalRegistry");

            EnumType et = gd.getInterface(WellKnownStuff.getInterfaceID(WellKnownInterface.Private)).Types.getItem("GlobalServiceRegistry") as EnumType;
            if (et == null)
                throw new DescriptionDependeciesException("Не найден тип 'GlobalServiceRegistry'");
            // Any exception in this block stops the rest of loading and is logged, wrapped in
            // GlobalActionException if it is of another kind. loaded is set either way, so load
            // never retries.
            try
                {
                foreach (EnumTypeItem i in et.Elements)
                    services.Add(new GlobalServiceDescription(this, i));

                Observer observer =
                    new Observer((ifc, type, attr) =>
                        {
                        addActionList(ifc, type, attr);
                        });
                DatabaseScanner.rescan(db, observer);
                }
            catch (GlobalActionException ex)
                {
                ExceptionLog.addException(ex);
                }
            catch (Exception ex)
                {
                ExceptionLog.addException(new GlobalActionException(ex.ToString(), ex));
                }
            loaded = true;
            }

        private void addActionList(iInterface ifc, EnumType type, ServiceActionAttribute attr)
            {
            // The service is matched by name; an unknown name throws, and load catches and logs
            // that exception.
            GlobalServiceDescription svc = getService(attr.BindedServiceName);
            if (svc == null)
                throw new GlobalActionException(string.Format("Не найден глобальный сервис '{0}' указанный атрибутом #GlobalAction для типа {1}.{2}", attr.Name, ifc.Name, type.Name));

            foreach (EnumTypeItem it in type.Elements)
                {
                // Both capitalizations of the Hidden attribute are accepted.
                bool hidden = it.Attributes["Hidden"] != null ||
                              it.Attributes["hidden"] != null;

                //description
                ArgumentsDeclaration decl = Args.tryLoad(ifc, it);
                svc.addAction(new GlobalActionDescription(svc, it, decl, hidden));
                }
            }
        }

    public static class ActionResolverExtension
        {
        /// <summary>
        /// Reads the layout that save writes: the service ID, the action ID, then a segment holding
        /// the arguments. When the action is unknown, or the segment does not end where expected,
        /// skip_read_segment is called before the SerializationException is thrown.
        /// </summary>
        public static iGlobalAction load(this iActionResolver lib, Libs.SerialStream st)
            {
            ushort id = Libs.SerialStreamStuff.pop_ushort(st);
            ushort idx = Libs.SerialStreamStuff.pop_ushort(st);
            Libs.SerialStreamStuff.Pointer ptr = Libs.SerialStreamStuff.begin_read_segment(st);
            iGlobalAction act = lib.resolveAction(id, idx);
            if (act == null)
                {
                Libs.SerialStreamStuff.skip_read_segment(st, ptr);
                throw new System.Runtime.Serialization.SerializationException(string.Format("Не найден GlobalAction c id:{0} для сервиса с id:{1}", idx, id));
                }

            act.Args.load(st);

            if (Libs.SerialStreamStuff.end_read_segment(st, ptr) == false)
                {
                Libs.SerialStreamStuff.skip_read_segment(st, ptr);
                throw new System.Runtime.Serialization.SerializationException(string.Format("Ошибка при загрузке параметров для GlobalAction:{0}", getFullName(act)));
                }
            return act;
            }

        public static void save(this iGlobalAction self, Libs.SerialStream st)
            {
            // IDs are written as 16-bit values, so they must fit in 0 to 65535 to round-trip
            // through load.
            Libs.SerialStreamStuff.push_ushort(st, (ushort)self.Description.Service.ID);
            Libs.SerialStreamStuff.push_ushort(st, (ushort)self.Description.ID);
            Libs.SerialStreamStuff.Pointer ptr = Libs.SerialStreamStuff.begin_write_segment(st);
            // When Args is null, no arguments are written, but the segment is still begun and
            // ended.
            self.Args?.save(st);
            Libs.SerialStreamStuff.end_write_segment(st, ptr);
            }

        public static string getFullName(this iGlobalAction act)
            {
            // The result has the form "Service.Action". A null act or missing names leave empty
            // parts, so a null act gives ".".
            string a = act?.Description?.Name;
            return act?.Description?.Service?.Name + "." + a;
            }
        }
    }
