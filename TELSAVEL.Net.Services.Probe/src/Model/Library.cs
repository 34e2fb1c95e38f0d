using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Tormeno.Net;
using Tormeno.Net.Desc;

namespace TELSAVEL.Net.Services.Probe.Model
{
    /// <summary>
    /// Наиболее общее исключение, содержит аттрибуты, облегчающие поиск проблем.
    /// </summary>
    public class ProbeException : System.Exception
    {
        public ProbeException(System.Exception e)
            : base("Unhandled exception", e)
        {
            // Line -1 marks an unknown source line. ToString omits any Line of zero or less, which
            // also covers constructors that leave it at 0.
            this.Line = -1;
        }

        public ProbeException(string error_message, string hint = null)
            : base(error_message)
        {
            this.Hint = hint;
        }

        public ProbeException(EnumTypeItem it, string error_message, string hint = null)
            : base("Проба " + it.Name + " - " + error_message)
        {
            this.SourceDesc = it;
            this.Hint = hint;
        }

        public ProbeException(Tormeno.UDDB.Attribute attr, EnumTypeItem it, string error_message, string hint = null)
            : base("Проба " + it.Name + " - " + error_message)
        {
            this.SourceDesc = it;
            this.Hint = hint;
            this.Line = attr.Line;
        }

        public string Hint { get; set; }

        public EnumTypeItem SourceDesc { get; set; }

        public Probe Probe { get; set; }

        public int Line { get; set; }

        /// <summary>
        /// Позволяет определить, с каким устройством не получислось разобраться
        /// </summary>
        public Device Device { get; set; }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // No constructor sets Device, so it is omitted here when it has not been assigned.
            sb.Append(this.Device == null ? string.Empty : ("Устройство " + this.Device.Name + " "));
            sb.Append(this.SourceDesc == null ? string.Empty : (this.SourceDesc.Name + " id:" + this.SourceDesc.Value + " "));
            sb.Append(this.Message).Append(" ");
            sb.Append(this.Hint == null ? string.Empty : this.Hint);
            sb.Append(this.Line <= 0 ? string.Empty : (" строка:" + this.Line));
            return sb.ToString();
        }
    }

    /// <summary>
    /// Определяет имена типов peyloda.
    /// </summary>
    public static class InterfaceProbe
    {
        public static string cMessageTagTypeName = "MessageTags";
        public static string cProbeTagTypeName = "ProbeTags";
        public static string cProbeIdTypeName = "ProbeID";
        public static string cTopicTypeName = "Topics";
    }

    /// <summary>
    /// Доступ ко всем устройствам и всем пробам в библиотеке.
    /// </summary>
    public class Library
    {
        /// <summary>
        /// Создает модель пробы из библиотеки устройств, переданной в конструктор.
        /// Если описание пробы в библиотеке устройств не верно, метод сгенерирует исключение ProbeException.
        /// Описание библиотеки устройств не может быть нулевым.
        /// Если в библиотеке не содержиться информации о пробах, пробы не будут загружены.
        /// </summary>
        public Library(iDeviceLibrary dl)
        {
            DeviceLibrary = dl;
            foreach (iDevice d in dl.Devices)
            {
                if (d.VID == WellKnownStuff.getDeviceVid(WellKnownDevice.dev_test)) continue; //тестовое устройство не попадает к нам.
                if (d.getInterface(WellKnownStuff.getInterfaceID(WellKnownInterface.interface_probe)) == null) continue; //Отсекаем устройства, неимеющие интерфейса PROBE
                Device vid = new Device(this, d);
                // Dictionary.Add throws if two devices share a VID.
                this.devices.Add(d.VID, vid);
            }
        }

        /// <summary>
        /// Устройства набора.
        /// </summary>
        public iDeviceLibrary DeviceLibrary { get; private set; }

        /// <summary>
        /// Перечисление всех возникших при разборе исключений.
        /// </summary>
        public IEnumerable<ProbeException> Exceptions
        {
            get { return this.exceptions; }
        }

        public Probe getProbe(int vid, int probe_id)
        {
            Device dev;
            if (!this.devices.TryGetValue(vid, out dev))
                return null;
            return dev.getProbe(probe_id);
        }

        public Probe getProbe(long dsid)
        {
            // In dsid, bits 32 to 63 hold the VID and bits 16 to 31 hold the probe ID. For
            // example, 0x0000000500030000 gives VID 5 and probe 3. The low 16 bits are ignored
            // here; EventProbe.getMessage reads them as the message ID.
            return this.getProbe((int)(dsid >> 32), (int)(dsid >> 16 & 0xffff));
        }

        public IEnumerable<Probe> getProbes(int vid)
        {
            Device dev;
            // An unknown VID returns null, not an empty sequence.
            if (!this.devices.TryGetValue(vid, out dev))
                return null;
            return dev.Probes;
        }

        public IEnumerable<Device> Devices
        {
            get { return this.devices.Values; }
        }

        public Device getDevice(int vid)
        {
            Device dev;
            if (!this.devices.TryGetValue(vid, out dev))
                return null;
            return dev;
        }

        public Device getDevice(string name)
        {
            // This is a linear search that returns the first device with that name.
            foreach (KeyValuePair<int, Device> pair in this.devices)
            {
                if (pair.Value.Name == name) return pair.Value;
            }
            return null;
        }

        public void _addLoadingException(ProbeException e)
        {
            this.exceptions.Add(e);
        }

        private Dictionary<int, Device> devices = new Dictionary<int, Device>();

        private List<ProbeException> exceptions = new List<ProbeException>();
    }

    /// <summary>
    /// Валидатор для DSL, который отвечает за обработку атрибутов, касающихся проб.
    /// </summary>
    [DSLValidator]
    public class ProbeDSLValidator : iValidator, iExceptionLogger<Exception>
    {
        public ProbeDSLValidator()
        {
            this.ExceptionLog = new ExceptionLog();
        }

        /// <summary>
        /// Выводит напечатное имя тестов. 
        /// Это имя выводится на экран при запуске тестов.
        /// </summary>
        public string Name { get { return "Probe DSL"; } }

        /// <summary>
        /// Лог исключений.
        /// </summary>
        public iExceptionLog<Exception> ExceptionLog { get; }

        /// <summary>
        /// Выполняет разбор DSL описания и лога ошибок.
        /// </summary>
        public eValidationTestResult test(iDeviceLibrary ctx)
        {
            // A fresh Library is built on every call, and all loading errors are collected while
            // it is constructed. Any logged exception, including ones from earlier calls, makes
            // the result Fail.
            Library lib = new Library(ctx);
            foreach (var exception in lib.Exceptions)
                this.ExceptionLog.addException(exception);

            if (!this.ExceptionLog.Empty)
                return eValidationTestResult.Fail;

            return eValidationTestResult.Pass;
        }
    }
}
