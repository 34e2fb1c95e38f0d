using System;
using System.Collections.Generic;

namespace Tormeno.Net.Driver {

    /// <summary>
    /// Исключения InterfaceDriver.
    /// </summary>
    public class InterfaceDriverException : NetException {
        public InterfaceDriverException(string msg = null, Exception innerException = null)
            : base(msg, innerException) { }
    }

    /// <summary>
    /// Стандратная реализация iDriverManager.
    /// </summary>
    public class DriverManager : iDriverManager, iSyncObject, Log.iLogger {

        /// <summary>
        /// Библиотека драйверов интерфейсов.
        /// </summary>
        private InterfaceDriverLibrary lib = null;

        /// <summary>
        /// Список подключенных драйверов к системе.
        /// </summary>
        private SortedList<int, iDriver> drivers;

        /// <summary>
        /// Создает DriverManager на хосте host.
        /// </summary>
        /// <param name="host">Хост</param>
        public DriverManager(iVirtualDevice host) {
            Host = host;
            Logger = new Log.LogNode(Host.Logger, "DriverManager");
            drivers = new SortedList<int, iDriver>();
        }

        /// <summary>
        /// Библиотека драйверов интерфейсов.
        /// </summary>
        public InterfaceDriverLibrary Library {
            // Until set, the global library is used, and it is created lazily on first access.
            get { return lib ?? (lib = InterfaceDriverLibrary.Instance); }
            set { lib = value; }
        }

        /// <summary>
        /// Хост, на котором работает менеджер.
        /// </summary>
        public iVirtualDevice Host { get; private set; }

        /// <summary>
        /// Устанавливает в менеджер драйвер.
        /// </summary>
        /// <param name="drv">Драйвер</param>
        /// <param name="initiator">Метод-инициализатор драйвера.</param>
        public bool install(iDriver drv,
            Func<iDriver, bool> initiator = null) {
            if (drv == null) {
                return false;
            }
            // A driver object that is already installed somewhere cannot be reused.
            if (drv.Installed) {
                return false;
            }
            // Only one driver may be installed per interface ID.
            if (drivers.ContainsKey(drv.InterfaceID)) {
                return false;
            }
            // This assumes the host is also an iLocalDevice; otherwise the cast throws
            // InvalidCastException.
            var lif = ((FrontEnd.iLocalDevice)Host).getServerInterface(drv.InterfaceID);
            if (lif == null) {
                return false;
            }
            // The driver is added to the table only after its own install returns; if that throws,
            // the manager is left unchanged.
            drv.install(this, lif, initiator);
            drivers.Add(drv.InterfaceID, drv);
            return true;
        }

        /// <summary>
        /// Устанавливает драйвер интерфейса с заданным идентификатором.
        /// </summary>
        /// <param name="interface_id">Идентификатор интерфейса</param>
        /// <returns>true если успешно false если ошибка</returns>
        public bool install(int interface_id, int version = 0, Func<iDriver, bool> initiator = null) {
            // Checked before creating a driver, so no factory runs for an interface that is
            // already taken.
            if (drivers.ContainsKey(interface_id)) {
                return false;
            }
            // If no factory exists, createDriver returns null and the null-driver check makes this
            // false.
            return install(Library.createDriver(interface_id, version), initiator);
        }

        /// <summary>
        /// Удаляет драйвер интерфейса с заданным идентификатором.
        /// </summary>
        /// <param name="interface_id">Идентификатор интерфейса</param>
        /// <returns>true если ок</returns>
        public bool uninstall(int interface_id) {
            if (!isInstalled(interface_id)) {
                return false;
            }
            var v = drivers[interface_id];
            // Removed before uninstall runs, so a call made during uninstall no longer sees this
            // driver.
            drivers.Remove(interface_id);
            v.uninstall();
            return true;
        }

        /// <summary>
        /// Проверяет, подключен ли в этот менеджер драйвер 
        /// устрйства с интерфейсом interface_id.
        /// </summary>
        /// <param name="interface_id">Идентификатор интерфейса</param>
        /// <returns>true или false</returns>
        public bool isInstalled(int interface_id) {
            return drivers.ContainsKey(interface_id);
        }

        /// <summary>
        /// Возвращает драйвер интерфейса с идентификатором interface_id.
        /// </summary>
        /// <param name="interface_id">Идентификатор интерфейса</param>
        /// <returns>Драйвер</returns>
        public iDriver getDriver(int interface_id) {
            if(!isInstalled(interface_id)) {
                return null;
            }
            iDriver ret;
            if (drivers.TryGetValue(interface_id, out ret)) {
                return ret;
            }
            return null;
        }

        /// <summary>
        /// Возвращает первый подключенный драйвер 
        /// заданного типа.
        /// </summary>
        /// <typeparam name="T">Тип драйвера</typeparam>
        /// <returns>Драйвер</returns>
        public T getDriver<T>() where T : class, iDriver {
            // Drivers are scanned in ascending interface ID order, so "first" means the lowest ID.
            foreach(var v in drivers.Values) {
                T ret = v as T;
                if(ret != null) {
                    return ret;
                }
            }
            return null;
        }

        /// <summary>
        /// Повставляет каждый драйвер на исполнение.
        /// </summary>
        /// <param name="dt">Квант времени, мс</param>
        public void tick(int dt) {
            // Drivers tick in ascending interface ID order; changing the table during a tick makes
            // the enumerator throw.
            foreach (var v in drivers.Values) {
                v.tick(dt);
            }
        }

        /// <summary>
        /// Возвращает логгер.
        /// </summary>
        public Log.iLogNode Logger { get; private set; }
    }
}
