/*
 * Keeps a registry of export driver types, each a title with a factory, and a list of open driver
 * instances bound to serial streams. Open looks up a type by title, creates a driver, configures
 * and opens its port, starts the driver and records it. Data, State and Tick then forward each
 * call to every open driver in the order they were opened. Close and CloseAll stop drivers and
 * close their ports.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using Tormeno.Net.Desc;
using Tormeno.Net.Libs;
using Tormeno.Net.Log;

namespace ElbeBex.Rdf
{
    public class ExportManager : IDisposable, iLogger
    {
        /// <summary>
        /// Зарегистрированные драйверы
        /// </summary>
        public IEnumerable<ExporterType> AvailableExporters
        {
            get { return avail_list; }
        }

        /// <summary>
        /// Registry entry; the factory receives the instance name given to Open.
        /// </summary>
        public class ExporterType
        {
            public ExporterType(Func<string, IIExportDriver> factory, string title, string help, iType param)
            {
                Factory = factory;
                Title = title;
                Help = help;
                Param = param;
            }

            public Func<string, IIExportDriver> Factory;
            public string Title;
            public string Help;
            public iType Param;
        }

        readonly List<ExporterType> avail_list = new List<ExporterType>();
        readonly List<ExporterInstance> open_list = new List<ExporterInstance>();
        public ExportManager()
        {
            Logger = new LogNode(null, "RDFExportManager");
        }

        /// <summary>
        /// Регистрация всех драйверов
        /// </summary>
        public void InstallAllDriver()
        {
            Arp951.install(this);
            Arp952.Install(this);
            Arp953.Install(this);
        }

        public void RegisterExporter(Func<string, IIExportDriver> factory, string title, string help, iType paramType)
        {
            avail_list.Add(new ExporterType(factory, title, help, paramType));
        }

        /// <summary>
        /// Получения информации (youid,help) по драйверу
        /// </summary>
        /// <param name="title"></param>
        /// <returns></returns>
        public ExporterType GetExportDriver(string title)
        {
            // Returns the first registration with an exactly matching title, or null when none
            // matches, so with duplicate titles the earliest registration wins.
            return avail_list.FirstOrDefault(exp => (exp.Title == title));
        }

        /// <summary>
        /// Открытие драйвера
        /// </summary>
        /// <param name="instanceName">Имя драйвера(произвольное)</param>
        /// <param name="title">id драйвера для открытия</param>
        /// <param name="port"></param>
        /// <param name="param"></param>
        public void Open(string instanceName, string title, SerialStream port, Instance param)
        {
            // A stream without a SerialPort is allowed, and the driver is then started without
            // configuring or opening a port. An unknown title or a factory returning null throws
            // before anything is opened.
            if (port == null)
                throw new ArgumentNullException("port");

            // найти заводской драйвер
            var driver = GetExportDriver(title);

            if (driver == null)
                throw new Exception("Unknown driver type - " + title);


            // создать экземпляр
            IIExportDriver inst = driver.Factory(instanceName);
            if (inst == null)
                throw new Exception("Exporter factory failed");

            // настроить и открыть порт
            if(port.Port != null)
            {
                // ChargePort runs before Open because SerialPort buffer sizes can only be changed
                // while the port is closed.
                inst.ChargePort(port.Port);
                port.Port.Open();
            }

            // запустить экземпляр
            inst.Start(port, param);

            // сохранить экземпляр драйвера и его параметров работы
            open_list.Add(new ExporterInstance(instanceName, driver, inst, param, port));
        }

        /// <summary>
        /// Sets the baud rate, wraps the port and delegates; any exception, including one from the
        /// driver's Start, closes the port before being rethrown.
        /// </summary>
        public void Open(string instanceName, string title, SerialPort port, int serial_baundrate, Instance param)
        {
            if (port == null)
                throw new ArgumentNullException("port");

            try
            {
                port.BaudRate = serial_baundrate;
                var serialStream = new SerialStream(port);

                Open(instanceName, title, serialStream, param);
            }
            catch (Exception)
            {
                // закрываем порт
                port.Close();
                throw;
            }
        }
        /// <summary>
        /// The instance is removed first, so it no longer receives Data, State or Tick; then the
        /// driver is stopped and its port closed.
        /// </summary>
        public void Close(ExporterInstance instance)
        {
            open_list.Remove(instance);
            instance.close();
        }

        /// <summary>
        /// Every instance is closed before the list is emptied.
        /// </summary>
        public void CloseAll()
        {
            // закрыть список всех открых драйверов
            open_list.ForEach(it => it.close());
            open_list.Clear();
        }

        /// <summary>
        /// Список открытых драйверов
        /// </summary>
        public IEnumerable<ExporterInstance> OpenedDrivers
        {
            get { return open_list; }
        }

        /// <summary>
        /// Экспорт информации
        /// </summary>
        /// <param name="peleng">значение в градусах</param>
        /// <param name="frequency">значение в Гц</param>
        /// <param name="channel"></param>
        /// <param name="eve"></param>
        public void Data(double peleng, double frequency, int channel, ExportDataEventEnum eve)
        {
            // транслируем данные всем открытым экспортам
            open_list.ForEach(it => it.Driver.Data(peleng, frequency, channel, eve));
        }

        /// <summary>
        /// Текущее состояние РДФ
        /// </summary>
        /// <param name="state"></param>
        public void State(EExportState state)
        {
            // транслируем данные о состоянии всем открытым экспортам
            open_list.ForEach(it => it.Driver.State(state));
        }

        /// <summary>
        /// dtMs is elapsed milliseconds, and every driver advances its timers by exactly this
        /// amount, so it must be the real interval since the last call.
        /// </summary>
        public void Tick(int dtMs)
        {
            // транслируем данные всем открытым экспортам
            open_list.ForEach(it => it.Driver.Tick(dtMs));
        }

        public void Dispose()
        {
            CloseAll();
        }

        /// <summary>
        /// Драйвер открытого экземпляра 
        /// </summary>
        public class ExporterInstance
        {
            /// <summary>
            /// Stream and Param are optional; close skips the port when either the stream or its
            /// SerialPort is null.
            /// </summary>
            public ExporterInstance(string name, ExporterType type, IIExportDriver inst, Instance param = null, SerialStream stream = null)
            {
                Name = name;
                Type = type;
                Driver = inst;
                Stream = stream;
                Param = param;
            }

            public string Name { get; set; }

            public ExporterType Type { get; private set; }

            public IIExportDriver Driver { get; private set; }

            public SerialStream Stream { get; set; }

            public Instance Param { get; set; }

            /// <summary>
            /// The driver is stopped first so that it drops its stream before the port closes.
            /// </summary>
            public void close(){
                Driver.Stop();
                if (Stream != null && Stream.Port != null)
                    Stream.Port.Close();
            }
        }

        #region iLogger

        /// <summary>
        /// Узел логирования
        /// 
        /// </summary>
        public iLogNode Logger { get; private set; }

        #endregion

    }
}
