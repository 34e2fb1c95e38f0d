using System;
using System.Collections.Generic;
using Tormeno;

using UDDB = Tormeno.UDDB;
using Tormeno.Net.Log;

namespace Tormeno.Net.Desc.Profile {
    /// <summary>Базовая ошибка, возникающая при работе менеджера профилей</summary>
    public class ProfileException : NetException {
        public ProfileException(string msg, Exception inner = null) : base(msg, inner) { }
    }

    /// <summary>Менеджер профилей. Используется для очень частных случаев, когда для реализации DSL не подходят типы и атрибуты uddb</summary>
    public class ProfileManager : iLogger {
        private static ProfileManager instance;
        private Observer observer;

        /// <summary>
        /// Starts with the update flag raised, so the first lazyUpdate always scans.
        /// </summary>
        private ProfileManager() {
            Logger = new LogNode(null, "ProfileManager");
            observer = new Observer();
            UpdateRequest = true;
        }
        static ProfileManager() {
            instance = new ProfileManager();
        }
        /// <summary>Получить доступ к единственному экземпляру</summary>
        public static ProfileManager Instance { get { return instance; } }

        /// <summary>Привязать к профилю библиотеку устройств</summary>
        public iDeviceLibrary Library { get; set; }
        /// <summary>Зарегистрировать новый профиль для сканирования и обновления</summary>
        public void registerProfile(iProfile p) {
            if (p == null) throw new ArgumentNullException("p");
            // Registering the same profile twice adds it twice, and it then receives every define
            // twice per scan.
            observer.listeners.Add(p);
            p.Manager = this;
            UpdateRequest = true;
        }


        /// <summary>Получить указанный профиль </summary>
        /// <typeparam name="T">Тип профиля</typeparam>
        public T getProfile<T>() where T : class, iProfile {
            // Returns the first registered profile assignable to T, in registration order.
            foreach (iProfile pr in observer.listeners) {
                T t = pr as T;
                if (t != null) return t;
            }
            return null;
        }

        /// <summary>Переустановить флаг, подталкивающий LazyUpdate к перезапуску сканирования библиотеки устройств</summary>
        public bool UpdateRequest { get; set; }

        /// <summary>Обновить кэш профилей. Перебрать все типы, атрибуты и т.д. привести их к описаниям профиля</summary>
        public void rescan() {
            // Falls back to the network manager's library only when none was bound.
            if (Library == null) Library = NetManager.Instance.DeviceLibrary;
            DatabaseScanner.rescan(Library, observer);
            UpdateRequest = false;
        }
        /// <summary>Если взведен флаг запроса на обновление, то обновить</summary>
        public bool lazyUpdate() {
            if (!UpdateRequest) return false;
            // The flag is cleared before scanning, so a rescan that throws is not retried on the
            // next call.
            UpdateRequest = false;
            rescan();
            return true;
        }

        public iLogNode Logger { get; private set; }

        internal class Observer : iDatabaseVisitor {
            public Observer() {
            }
            internal List<iProfile> listeners = new List<iProfile>();

            public void begin() {
                // Each scan begins by clearing every listener, so results never pile up across
                // rescans.
                foreach (iProfile l in listeners) l.clear();
            }
            public void visit(iDefine t) {
                foreach (iProfile l in listeners) l.addDefine(t);
            }
            public void complete() {
                foreach (iProfile l in listeners) l.updateComplete();
            }

            public bool visit(iDevice dev) { return true; }
            /// <summary>
            /// Only interface 255 is descended into; all other interfaces are skipped during the
            /// scan.
            /// </summary>
            public bool visit(iInterface ifc) { return ifc.ID == 255; }
            public void visit(iMethod mtd) { }
            public void visit(iProperty prop) { }
            public void visit(iEvent eve) { }
            public void visit(iType t) { }
        }
    }
}
