using System;
using System.Collections;
using System.Collections.Generic;

namespace Tormeno.Net.Driver {
    /// <summary>
    /// Библиотека драйверов для системы. Представляет собой фабрику 
    /// драйверов, позволяет в любомо момет получить драйвер опреденленного 
    /// интерфейса и версии. Получение драйвера происходит посредтсвом 
    /// фабрики InterfaceDriverFactory.
    /// </summary>
    public class InterfaceDriverLibrary {

        /// <summary>
        /// Описатель глобального экземпляра.
        /// </summary>
        private static InterfaceDriverLibrary instance = null;

        /// <summary>
        /// Глобальный экземпляр библиотеки. 
        /// </summary>
        public static  InterfaceDriverLibrary Instance {
            get {
                // Lazy creation without locking; concurrent first access can create two instances.
                if(instance == null) {
                    instance = new InterfaceDriverLibrary();
                }
                return instance;
            }
        }

        /// <summary>
        /// Список драйверов.
        /// </summary>
        private SortedList<int, InterfaceDriverFactory>[] drivers;

        /// <summary>
        /// Создает библиотеку драйверов для интерфейсов.
        /// </summary>
        public InterfaceDriverLibrary() {
            // One slot per interface ID; an ID outside 0 to 255 throws IndexOutOfRangeException in
            // every method.
            drivers = new SortedList<int, InterfaceDriverFactory>[256];
        }

        /// <summary>
        /// Регистрирует фабрику драйверов для интерфейса 
        /// с идентификатором interfaceID версии version.
        /// </summary>
        /// <param name="interfaceID">Идентификатор интерфейса</param>
        /// <param name="version">Версия драйвера</param>
        /// <param name="factory">Фабрика</param>
        /// <returns>Успешно</returns>
        public bool register(int interfaceID, int version, InterfaceDriverFactory factory) {
            if (factory == null) {
                throw new ArgumentNullException(nameof(factory));
            }
            var t = drivers[interfaceID];
            if (t == null) {
                drivers[interfaceID] = new SortedList<int, InterfaceDriverFactory>();
                drivers[interfaceID].Add(version, factory);
                return true;
            }
            // A duplicate version is reported as false instead of replacing the existing factory.
            if (t.ContainsKey(version)) {
                return false;
            }
            drivers[interfaceID].Add(version, factory);
            return true;
        }

        /// <summary>
        /// Удаляет фабрику драйверов для драйвера интерфейса с 
        /// идентификатором interfaceID версии version из библиотеки.
        /// </summary>
        /// <param name="interfaceID">Идентификатор интерфейса</param>
        /// <param name="version">Версия драйвера</param>
        /// <returns>Успешно</returns>
        public bool remove(int interfaceID, int version) {
            var t = drivers[interfaceID];
            if (t == null) {
                return false;
            }
            // The per-interface list stays allocated after it becomes empty; isDriverExist still
            // checks Count for this reason.
            return t.Remove(version);
        }

        /// <summary>
        /// Создает драйвер для интерфейса с идентификтором interfaceID 
        /// версии version.
        /// </summary>
        /// <param name="interfaceID">Идентификатор интерфейса</param>
        /// <param name="version">Версия</param>
        /// <returns>Драйвер или null если ошибка</returns>
        public iDriver createDriver(int interfaceID, int version) {
            if (drivers[interfaceID] == null) {
                return null;
            }
            InterfaceDriverFactory ret;
            if (drivers[interfaceID].TryGetValue(version, out ret)) {
                // Each call runs the factory, giving a new driver instance.
                return ret();
            }
            return null;
        }

        /// <summary>
        /// Проверяет, есть ли в библиотеке драйвер для 
        /// интерфейса c идентификатором interfaceID.
        /// </summary>
        /// <param name="interfaceID">Идентификатор интерфейса</param>
        /// <param name="version">Версия, -1 = любая</param>
        /// <returns>true если есть</returns>
        public bool isDriverExist(int interfaceID, int version = -1) {
            // Any negative version means "any version".
            if (version < 0) {
                return drivers[interfaceID] != null && drivers[interfaceID].Count != 0;
            }
            if (drivers[interfaceID] == null) {
                return false;
            }
            return drivers[interfaceID].ContainsKey(version);
        }

        /// <summary>
        /// Возвращает список всех возможных версий 
        /// драйвера для interfaceID.
        /// </summary>
        /// <param name="interfaceID">Идентификатор интерфейса</param>
        /// <returns>Версии</returns>
        private IEnumerable<int> enumVersion(int interfaceID) {
            if (drivers[interfaceID] == null) {
                return null;
            }
            return drivers[interfaceID].Keys;
        }
    }

    /// <summary>
    /// Помошник для InterfaceDriverLibrary.
    /// </summary>
    public static class InterfaceDriverLibraryStuff {

        /// <summary>
        /// Регистрирует все драйверы, которые должны быть 
        /// в системе по-умолчанию.
        /// </summary>
        /// <param name="self">Библиотека</param>
        public static void registerAllDefaultDriver(this InterfaceDriverLibrary self) {
            // This runs register with its return values ignored, so a version already present for
            // an interface is kept.
            self.register(0, 0, () => new URB.URBDriver());
            self.register(WellKnownStuff.getInterfaceID(WellKnownInterface.Node), 0, () => new NODE.NodeDriver());
            self.register(WellKnownStuff.getInterfaceID(WellKnownInterface.Infra), 0, () => new Infra.InfraDriver());
            self.register(WellKnownStuff.getInterfaceID(WellKnownInterface.Cpx), 0, () => new CPX.CPXDriver());
            self.register(WellKnownStuff.getInterfaceID(WellKnownInterface.RCU_C), 0, () => new RCU.RCUDriver());
        }
    }
}
