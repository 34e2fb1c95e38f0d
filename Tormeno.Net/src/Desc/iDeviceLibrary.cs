using Tormeno.UDDB;
using System.Collections.Generic;
using Tormeno.Net.Pkt;

namespace Tormeno.Net.Desc
{
    /// <summary>
    /// Library of device descriptions with lookups down to individual elements by vid, interface id
    /// and element id.
    /// </summary>
    public interface iDeviceLibrary
    {
        iUDDB UDDB { get; }

        /// <summary>
        /// Добавлет новое устройство (если оно со временем окажется нелокальным - оно будет перемещено в нелокальную библиотеку.
        /// </summary>
        void add(iDevice dev);

        /// <summary>
        /// Consulted to resolve devices the library does not hold.
        /// </summary>
        ExternalDeviceResolver DeviceResolver { get; set; }

        int DeviceCount { get; }

        iDevice getDevice(int vid);

        iDevice getDevice(string name);

        IEnumerable<iDevice> Devices { get; }

        /// <summary>
        /// Возвращает интерфейс по его vid:iid
        /// </summary>
        iInterface getInterface(int vid, int interfaceId);

        /// <summary>
        /// Возвращает интерфейс по его vid:iname
        /// </summary>
        iInterface getInterface(int vid, string interfaceName);

        /// <summary>
        /// All element lookups are addressed by the triple vid, iid, eid.
        /// </summary>
        iMethod getMethod(int vid, int iid, int eid);

        /// <summary>
        /// lhost.getProperty(11,1,0)
        /// </summary>
        iProperty getProperty(int vid, int iid, int eid);
        iEvent getEvent(int vid, int iid, int eid);
        iDefine getDefine(int vid, int iid, int eid);
        /// <summary>
        /// The URB command selects which element kind the eid refers to.
        /// </summary>
        iElement getElement(int vid, int iid, eURBCommand cmd, int eid);


        /// <summary>
        /// Возвращает фабрику данных для конкретного интерфейса. В фабрике для каждого свойства/метода/события
        /// выделяетяся фиксированная память
        /// </summary>
        /// <param name="interface_id">Идентфикатор интерфейса</param>
        iDataFactory getDataFactory(int interface_id);

        /// <summary>
        /// putDataFactory(int interface_id) для работы с сервером
        /// Возвращает фабрику данных для конкретного интерфейса. В фабрике создаются 
        /// короткоживущие области памяти. После разбора данных пакета все данные фабрики удаляются
        /// через сборщик мусора  
        /// </summary>
        iDataFactory getCommonDataFactory(int interface_id);
    }
}
