using Tormeno.UDDB;
using System.Collections.Generic;
using Tormeno.Net.Graph;

namespace Tormeno.Net.Desc
{
    /// <summary>
    /// Called to supply a device the library does not hold, by VID or name.
    /// </summary>
    public delegate iDevice ExternalDeviceResolver(iDeviceLibrary libs, int VID, string name);

    /// <summary>
    /// Device description: identity numbers, interfaces and the library that holds it.
    /// </summary>
    public interface iDevice : iEntity
    {
        iDeviceLibrary Library { get; set; }

        /// <summary>
        /// Описание устройства
        /// </summary>
        UDDB.Device Description { get; }

        /// <summary>
        /// Добавляет интерфейс в коллекцию устройства
        /// </summary>
        /// <param name="ifc">Интерфейс устройства</param>
        void addInterface(iInterface ifc);

        /// <summary>
        /// Возвращает интерфейс устройства по его IID
        /// </summary>
        /// <param name="id">IID</param>
        iInterface getInterface(int id);

        /// <summary>
        /// Возвращает интерфейс устройства по его имени
        /// </summary>
        /// <param name="name">DID</param>
        iInterface getInterface(string name);

        /// <summary>
        /// Перечисляет все интерфейсы этого устройства
        /// </summary>
        IEnumerable<iInterface> Interfaces { get; }

        /// <summary>
        /// Идентификатор устройства
        /// </summary>
        int VID { get; }

        /// <summary>
        /// Предварительная идентификация устройства
        /// </summary>
        int CID { get; }

        /// <summary>
        /// Идентификатор разработчика
        /// </summary>
        int DID { get; }

        /// <summary>
        /// Starts late binding for the device's interfaces; the result reports whether it
        /// succeeded.
        /// </summary>
        bool startLateBinding();
    }

}
