/*
 * View model for one ARP-95 export entry, built on Caliburn.Micro's Screen. The constructor fills
 * fixed protocol and baud-rate lists and the serial ports present at that moment, then Update
 * copies an RdfExportInfo into the selection properties. Every setter raises a property-change
 * notification so bound views refresh. Connect turns the current selections into Arp95Settings,
 * wraps them in RdfExportSettings, pushes them to the export service, and writes a trace entry
 * with the user name, device path and the service's printed name and settings.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using Caliburn.Micro;
using Net.Services;
using Net.Services.Trace;
using ElbeBex.Core;

namespace ElbeBex.Rdf
{
    public class Arp95ExportItemViewModel : global::Caliburn.Micro.Screen, IRdfExportItem
    {
        private RdfExportInfo _info;
        private readonly IRdfExportService _exportService;
        private readonly IAuthService _auth;
        private bool _isConnected;
        private string _serialPort;
        private string _description;
        private string _devicePath;
        private KeyValuePair<Arp95Type, string> _selectedProtocol;
        private KeyValuePair<int, string> _selectedBoundRate;
        private TormenoTracer _tracer;

        public Arp95ExportItemViewModel(RdfExportInfo info, IRdfExportService exportService, IAuthService auth, IUrbHost host)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            if (exportService == null)
            {
                throw new ArgumentNullException(nameof(exportService));
            }
            if (auth == null)
            {
                throw new ArgumentNullException(nameof(auth));
            }
            if (host == null)
            {
                throw new ArgumentNullException(nameof(host));
            }
            _exportService = exportService;
            _auth = auth;
            _tracer = TracerFactory.GetTracerTormeno(host);
            // DevicePath is set only here; Update does not refresh it, so RiseChanged sends this
            // first value unless a binding changes it.
            DevicePath = info.Settings.DevicePath;
            DisplayName = "Экспорт в формате АРП-95";
            IsConnected = false;
            // A snapshot taken once; ports attached later are not listed until a new view model is
            // built.
            SerialPortList = SerialPort.GetPortNames();
            ProtocolList =
                new[]
                {
                    new KeyValuePair<Arp95Type, string>(Arp95Type.Arp1,
                        "ТОПАЗ 2000, АЛЬФА, НОРД, СИНТЕЗ"),
                    new KeyValuePair<Arp95Type, string>(Arp95Type.Arp2,
                        "РАДУГА–2, ВНИИРА–ОВД, МВРЛ–СВК"),
                    new KeyValuePair<Arp95Type, string>(Arp95Type.Arp3,
                        "Коринф, АЛЬФА")
                };
            // Keys are the rates saved as Arp95Settings.BaudRate; values are only the display
            // text.
            BoundRateList = new[]
            {
                new KeyValuePair<int, string>(4800, "4 800"),
                new KeyValuePair<int, string>(9600, "9 600"),
                new KeyValuePair<int, string>(19200, "19 200"),
                new KeyValuePair<int, string>(38400, "38 400"),
                new KeyValuePair<int, string>(57600, "57 600"),
                new KeyValuePair<int, string>(115200, "115 200"),
                new KeyValuePair<int, string>(230400, "230 400"),
            };

            // Must stay after both lists are assigned, because Update searches them for the stored
            // selections.
            Update(info);
        }

        public KeyValuePair<int, string>[] BoundRateList { get; set; }

        public KeyValuePair<int, string> SelectedBoundRate
        {
            get { return _selectedBoundRate; }
            set
            {
                _selectedBoundRate = value;
                NotifyOfPropertyChange(() => SelectedBoundRate);
            }
        }

        public string[] SerialPortList { get; set; }

        public string SelectedSerialPort
        {
            get { return _serialPort; }
            set
            {
                _serialPort = value;
                NotifyOfPropertyChange(() => SelectedSerialPort);
            }
        }

        public KeyValuePair<Arp95Type, string>[] ProtocolList { get; set; }

        public KeyValuePair<Arp95Type, string> SelectedProtocol
        {
            get { return _selectedProtocol; }
            set
            {
                _selectedProtocol = value;
                NotifyOfPropertyChange(() => SelectedProtocol);
            }
        }

        /// <summary>
        /// Taken from info.Id in Update and sent back as the settings Id in RiseChanged, so the
        /// service updates the matching export.
        /// </summary>
        public Guid Id { get; private set; }

        public void Update(RdfExportInfo info)
        {
            _info = info;
            Id = info.Id;
            var arpSettings = new Arp95Settings();
            // Parses the stored custom string; a fresh Arp95Settings starts at 9600 baud before
            // loading.
            arpSettings.Load(info.Settings.Custom);

            // An unmatched type yields default(KeyValuePair), with the enum's default key and null
            // text.
            SelectedProtocol = ProtocolList.FirstOrDefault(d => d.Key == arpSettings.Type);

            // Same fallback for rates. For example, a stored 1200 is not listed, so the selection
            // becomes key 0 with null text, and a later Connect saves BaudRate 0.
            SelectedBoundRate = BoundRateList.FirstOrDefault(d => d.Key == arpSettings.BaudRate);

            // Kept as stored even when that port is absent from SerialPortList.
            SelectedSerialPort = arpSettings.SerialPort;

            IsConnected = info.IsConnected;

            Description = info.Description;
        }

        public bool IsConnected
        {
            get { return _isConnected; }
            set
            {
                _isConnected = value;
                NotifyOfPropertyChange(() => IsConnected);
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                NotifyOfPropertyChange(() => Description);
            }
        }


        public string DevicePath
        {
            get { return _devicePath; }
            set
            {
                _devicePath = value;
                NotifyOfPropertyChange(() => DevicePath);
            }
        }

        /// <summary>
        /// Rebuilds all settings from the current selections, always with type Arp95. Custom holds
        /// the serialized Arp95Settings string that Update later parses back.
        /// </summary>
        private void RiseChanged()
        {
            var arpSettings = new Arp95Settings
            {
                SerialPort = SelectedSerialPort,
                Type = SelectedProtocol.Key,
                BaudRate = SelectedBoundRate.Key
            };

            var deviceSettings = new RdfExportSettings()
            {
                Id = Id,
                DevicePath = DevicePath,
                Type = RdfExportType.Arp95,
                Custom = arpSettings.Save(),
            };
            _exportService.UpdateSettings(deviceSettings);
            // Runs after UpdateSettings, so the printed name and settings it reads by Id come from
            // the service after the new settings were handed over.
            _tracer.Rdf734ChangeExport(_auth.GetUserName(), DevicePath, _exportService.PrintName(Id), _exportService.PrintSettings(Id));
        }

        public void Connect()
        {
            RiseChanged();
        }

        public void Test()
        {
        }
    }
}
