/*
 * Builds the view models for an exporter list and a status panel. RdfExportViewModel loads the
 * existing exporters from the export service, subscribes to its change actions and keeps one child
 * item per exporter, adding, updating or removing items by Id as actions arrive. A TCP/IP item
 * sends its edited settings back to the service and traces each change. When the service sends
 * updates into the item through Update, a flag keeps the setters from writing those values back.
 * CommonStateViewModel observes driver state, shows it as three labelled StateViewModel tiles and
 * beeps on non-normal or disconnected states.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using Caliburn.Micro;
using NLog;
using ElbeBex.Rdf.Properties;
using ElbeBex.Core;
using ElbeBex.UrbNet;
using Net.Services;
using Net.Services.Trace;

namespace ElbeBex.Rdf
{
    /// <summary>
    /// Editable view of one TCP/IP exporter. Changes to DevicePath or GroupId, and calls to
    /// Connect, pack the local address, port and group into settings and hand them to the export
    /// service.
    /// </summary>
    public class RdfUdpExportItemViewModel : Screen, IRdfExportItem
    {
        private string _localAddress;
        private bool _isConnected;
        private string _devicePath;
        private int _localPort;
        private string _description;
        /// <summary>
        /// Raised while Update copies incoming info into the properties, so the setters skip
        /// RiseChanged and do not send the service's own data back to it.
        /// </summary>
        private bool _internalUpdate;
        private IRdfExportService _service;
        private readonly IAuthService _auth;
        private ushort[] _groupId;
        private TormenoTracer _tracer;

        /// <summary>
        /// Every argument is required. Update fills the properties from info under the
        /// internal-update flag, so building the item sends no settings.
        /// </summary>
        public RdfUdpExportItemViewModel(string[] localIps, RdfExportInfo info, IRdfExportService service, IAuthService auth, IUrbHost host)
        {
            if (localIps == null) throw new ArgumentNullException("localIps");
            if (info == null) throw new ArgumentNullException("info");
            if (service == null) throw new ArgumentNullException("service");
            if (auth == null) throw new ArgumentNullException("auth");
            if (host == null) throw new ArgumentNullException("host");
            _service = service;
            _auth = auth;
            _tracer = TracerFactory.GetTracerTormeno(host);
            LocalAddressList = localIps;
            Update(info);
            DisplayName = RS.RdfUdpExportItemViewModel_RdfUdpExportItemViewModel_DisplayName;
        }

        public string[] LocalAddressList { get; private set; }

        public string LocalAddress
        {
            get { return _localAddress; }
            // Unlike DevicePath and GroupId, this setter does not call RiseChanged; a new address
            // reaches the service only when Connect or one of those setters sends settings.
            set
            {
                if (value == _localAddress) return;
                _localAddress = value;
                NotifyOfPropertyChange(() => LocalAddress);
            }
        }

        public int LocalPort
        {
            get { return _localPort; }
            // Like LocalAddress, a new port is not sent on its own; it goes out with the next
            // RiseChanged.
            set
            {
                if (value == _localPort) return;
                _localPort = value;
                NotifyOfPropertyChange(() => LocalPort);
            }
        }


        public string DevicePath
        {
            get { return _devicePath; }
            set
            {
                if (value == _devicePath) return;
                _devicePath = value;
                RiseChanged();
                NotifyOfPropertyChange(() => DevicePath);
            }
        }

        /// <summary>
        /// Serializes the current address, port and group through TcpIpRdfSettings.Save into the
        /// Custom field of a TcpIp export record that carries this item's Id and device path. It
        /// then sends the record to the service and traces the change with the user name and the
        /// service's printed name and settings for this Id.
        /// </summary>
        private void RiseChanged()
        {
            if (_internalUpdate) return;

            var device = new TcpIpRdfSettings
            {
                LocalAddress = LocalAddress,
                LocalPort = LocalPort,
                GroupId = GroupId
            };
            var info = new RdfExportSettings
            {
                Id = Id,
                DevicePath = DevicePath,
                Type = RdfExportType.TcpIp,
                Custom = device.Save()
            };
            _service.UpdateSettings(info);
            _tracer.Rdf734ChangeExport(_auth.GetUserName(), DevicePath, _service.PrintName(Id), _service.PrintSettings(Id));
        }

        public bool IsConnected
        {
            get { return _isConnected; }
            set
            {
                if (value.Equals(_isConnected)) return;
                _isConnected = value;
                NotifyOfPropertyChange(() => IsConnected);
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                if (value == _description) return;
                _description = value;
                NotifyOfPropertyChange(() => Description);
            }
        }

        public Guid Id
        {
            get; set;
        }

        public ushort[] GroupId
        {
            get { return _groupId; }
            set
            {
                // Static Equals on arrays compares references, so a new array with the same
                // contents still counts as a change and sends settings.
                if (Equals(value, _groupId)) return;
                _groupId = value;
                RiseChanged();
                NotifyOfPropertyChange(() => GroupId);
            }
        }

        /// <summary>
        /// Sends the current settings, including LocalAddress and LocalPort edits that their own
        /// setters do not send.
        /// </summary>
        public void Connect()
        {
            RiseChanged();
        }

        /// <summary>
        /// Copies the service's info into the properties with _internalUpdate raised, so none of
        /// the setters call RiseChanged. The group, address and port come from loading Custom into
        /// a fresh TcpIpRdfSettings.
        /// </summary>
        public void Update(RdfExportInfo info)
        {
            _internalUpdate = true;
            Id = info.Id;
            IsConnected = info.IsConnected;
            DevicePath = info.Settings.DevicePath;
            Description = info.Description;

            var rdfDevice = new TcpIpRdfSettings();
            rdfDevice.Load(info.Settings.Custom);
            GroupId = rdfDevice.GroupId;

            LocalAddress = rdfDevice.LocalAddress;
            LocalPort = rdfDevice.LocalPort;
            _internalUpdate = false;
        }

        /// <summary>
        /// Opens a modal group picker seeded with the current group. Only an explicit true result
        /// applies the choice; false or null leaves the group as it was. A new group goes through
        /// the GroupId setter and therefore sends settings.
        /// </summary>
        public void SelectGroup()
        {
            var model = new RdfChannelGroupViewModel();
            model.GroupId = GroupId;
            var isSet = IoC.Get<IWindowManager>().ShowDialog(model);
            if (isSet != true) return;
            GroupId = model.GroupId;
        }
    }

    /// <summary>
    /// Keeps one active child item for each exporter reported by the export service. Items are
    /// matched to incoming actions by their Id.
    /// </summary>
    public class RdfExportViewModel : Conductor<IRdfExportItem>.Collection.AllActive, IDisposable
    {
        private readonly string _devicePath;
        private readonly IUrbHost _host;
        private readonly IAuthService _auth;
        /// <summary>
        /// Static, so the address list is resolved once and then shared by every instance for the
        /// life of the process.
        /// </summary>
        private static string[] _localIps;
        private readonly IRdfExportService _exportService;
        /// <summary>
        /// Subscription to the service's change actions; it is released in Dispose.
        /// </summary>
        private readonly IDisposable _changedSubscribe;
        private TormenoTracer _trace;

        /// <summary>
        /// Subscribes to changes first, then activates an item for every exporter the service
        /// already has.
        /// </summary>
        public RdfExportViewModel(string devicePath, IUrbHost host, IAuthService auth)
        {
            _devicePath = devicePath;
            _host = host;
            _auth = auth;
            _trace = TracerFactory.GetTracerTormeno(host);
            _exportService = UrbNetService.Instance.GetRdfExport();
            _changedSubscribe = _exportService.OnChanged.Subscribe(OnChanged);

            foreach (var rdfExportInfo in _exportService.GetExist())
            {
                AddEvent(rdfExportInfo);
            }

            DisplayName = RS.RdfExportViewModel_RdfExportViewModel_DisplayName;
            IsVisible = true;
        }

        private bool _isVisible;

        public bool IsVisible
        {
            get { return _isVisible; } 
            set
            {
                if (Equals(value, _isVisible)) return;
                _isVisible = value; 
                NotifyOfPropertyChange(() => IsVisible);
            }
        }

        /// <summary>
        /// Routes each service action by type to add, update or remove an item; an unknown action
        /// type throws.
        /// </summary>
        private void OnChanged(RdfExportAction rdfExportAction)
        {
            switch (rdfExportAction.Type)
            {
                case RdfExportActionType.Add:
                    AddEvent(rdfExportAction.Info);
                    break;
                case RdfExportActionType.Update:
                    UpdateEvent(rdfExportAction.Info);
                    break;
                case RdfExportActionType.Remove:
                    RemoveEvent(rdfExportAction.Info);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// An update for an Id that has no item is ignored.
        /// </summary>
        private void UpdateEvent(RdfExportInfo info)
        {
            var current = Items.FirstOrDefault(d => d.Id == info.Id);
            if (current == null) return;
            current.Update(info);
        }

        /// <summary>
        /// A removal for an Id that has no item is ignored.
        /// </summary>
        private void RemoveEvent(RdfExportInfo info)
        {
            var current = Items.FirstOrDefault(d => d.Id == info.Id);
            if (current == null) return;
            Items.Remove(current);
        }

        /// <summary>
        /// Picks the item type from the exporter type. TcpIp gets the address-editing item with the
        /// cached host addresses, Arp95 gets its own item, and any other type throws.
        /// </summary>
        private void AddEvent(RdfExportInfo info)
        {
            switch (info.Settings.Type)
            {
                case RdfExportType.TcpIp:
                    ActivateItem(new RdfUdpExportItemViewModel(GetLocalIps(), info, _exportService, _auth, _host));
                    break;
                case RdfExportType.Arp95:
                    ActivateItem(new Arp95ExportItemViewModel(info, _exportService, _auth, _host));
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Opens Explorer on the logs subfolder of the application data folder.
        /// </summary>
        public void OpenLog()
        {
            var path = IoC.Get<IAppInfo>().AppDataFolder;
            Process.Start("explorer.exe", System.IO.Path.Combine(path, "logs"));
        }

        /// <summary>
        /// Creates no item itself; items appear only through AddEvent, when GetExist or an Add
        /// action reports them. The trace reads the name and settings of the new Id.
        /// </summary>
        public async void AddArp()
        {
            var id = _exportService.AddArpExporter(_devicePath);
            await _trace.Rdf734AddExport(_auth.GetUserName(), _devicePath, _exportService.PrintName(id), _exportService.PrintSettings(id));
        }

        public async void AddUdpPi()
        {
            var id = _exportService.AddTcpIpExporter(_devicePath);
            await _trace.Rdf734AddExport(_auth.GetUserName(), _devicePath, _exportService.PrintName(id), _exportService.PrintSettings(id));
        }

        /// <summary>
        /// The trace is awaited before the removal, so the printed name and settings are read while
        /// the exporter still exists. The item leaves Items only through a Remove action.
        /// </summary>
        public async void RemoveItem(IRdfExportItem item)
        {
            await _trace.Rdf734RemoveExport(_auth.GetUserName(), _devicePath, _exportService.PrintName(item.Id), _exportService.PrintSettings(item.Id));
            _exportService.RemoveExporter(item.Id);
        }

        /// <summary>
        /// Resolves the machine's own host name and turns every returned address into a string.
        /// Later calls return the same cached array.
        /// </summary>
        public static string[] GetLocalIps()
        {
            if (_localIps == null)
            {
                var hostEntry = Dns.GetHostEntry(Dns.GetHostName());
                _localIps = hostEntry.AddressList.Select(d => d.ToString()).ToArray();
            }
            return _localIps;
        }

        /// <summary>
        /// Only ends the change subscription; the child items are left as they are.
        /// </summary>
        public void Dispose()
        {
            _changedSubscribe.Dispose();
        }
    }

    /// <summary>
    /// Status panel fed by driver state. Besides updating the tiles, it decides when to beep from
    /// the state transitions it observes.
    /// </summary>
    public class CommonStateViewModel : Screen, IObserver<RdfState>, IDisposable
    {
        private readonly IDisposable _stateSubscribe;
        private bool _beepControlEnabled;
        private bool _beepOff;
        /// <summary>
        /// Last state seen by BeepControl; it stays null until the first state arrives.
        /// </summary>
        private RdfState _prevState;
        /// <summary>
        /// Starts as true to mirror _beepControlEnabled starting as false.
        /// </summary>
        private bool _beepControlDisabled = true;

        /// <summary>
        /// The three tiles start in the disconnected/unknown presentation.
        /// </summary>
        public CommonStateViewModel()
        {
            State = new StateViewModel {DisplayName = Resources.CommonStateViewModel_CommonStateViewModel_StateLabel };
            Connection = new StateViewModel {DisplayName = Resources.CommonStateViewModel_CommonStateViewModel_ConnectionLabel };
            Mode = new StateViewModel {DisplayName = Resources.CommonStateViewModel_CommonStateViewModel_WorkModeLabel };
            SetDisconnected();
        }

        /// <summary>
        /// Subscribes, then pushes the driver's current state at once so the tiles are right before
        /// the next change. That first state is only recorded by BeepControl and does not beep.
        /// </summary>
        public CommonStateViewModel(IRdfDriver driver)
            :this()
        {
            _stateSubscribe = driver.OnStateChanged.Subscribe(this);
            OnNext(driver.CurrentState);
        }

        public StateViewModel State { get; private set; }

        public StateViewModel Connection { get; private set; }

        public StateViewModel Mode { get; private set; }

        /// <summary>
        /// Null states, and states arriving after Dispose, are ignored. Beep logic runs on every
        /// state, including a disconnected one. Disconnected overrides the rest, so its State and
        /// WorkMode fields are not shown.
        /// </summary>
        public void OnNext(RdfState value)
        {
            if (value == null) return;
            if (IsDisposed) return;
            BeepControl(value);
            if (value.ConnectionState == RdfConnectionState.Disconnected)
            {
                SetDisconnected();
                return;
            }
            SetState(value.State);
            SetMode(value.WorkMode);
            SetConnection(value.ConnectionState);
        }

        private void SetConnection(RdfConnectionState connectionState)
        {
            switch (connectionState)
            {
                case RdfConnectionState.Disconnected:
                    Connection.Value = Resources.CommonStateViewModel_SetDisconnected_Disconnected;
                    Connection.State = StateEnum.Error;
                    break;
                case RdfConnectionState.Downgrade:
                    Connection.Value = Resources.CommonStateViewModel_SetConnection_Downgrade;
                    Connection.State = StateEnum.Error;
                    break;
                case RdfConnectionState.Connected:
                    Connection.Value = Resources.CommonStateViewModel_SetConnection_Connected;
                    Connection.State = StateEnum.Normal;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("connectionState");
            }
        }

        /// <summary>
        /// LocalControl is shown as a warning and RemoteControl as normal; both use literal labels
        /// rather than resources.
        /// </summary>
        private void SetMode(RdfWorkModeEnum workMode)
        {
            switch (workMode)
            {
                case RdfWorkModeEnum.Unknown:
                    Mode.Value = Resources.CommonStateViewModel_SetDisconnected_Unknown;
                    Mode.State = StateEnum.Unknown;
                    break;
                case RdfWorkModeEnum.LocalControl:
                    Mode.Value = "МУ";
                    Mode.State = StateEnum.Warning;
                    break;
                case RdfWorkModeEnum.RemoteControl:
                    Mode.Value = "ДУ";
                    Mode.State = StateEnum.Normal;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("workMode");
            }
        }

        private void SetState(RdfStateEnum state)
        {
            switch (state)
            {
                case RdfStateEnum.Unknown:
                    State.Value = Resources.CommonStateViewModel_SetDisconnected_Unknown;
                    State.State = StateEnum.Unknown;
                    break;
                case RdfStateEnum.Normal:
                    State.Value = Resources.CommonStateViewModel_SetState_Norm;
                    State.State = StateEnum.Normal;
                    break;
                case RdfStateEnum.Warning:
                    State.Value = Resources.CommonStateViewModel_SetState_Warning;
                    State.State = StateEnum.Warning;
                    break;
                case RdfStateEnum.Error:
                    State.Value = Resources.CommonStateViewModel_SetState_Alarm;
                    State.State = StateEnum.Error;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("state");
            }
        }

        /// <summary>
        /// An error is handled like completion: the tiles fall back to disconnected and the
        /// exception itself is dropped.
        /// </summary>
        public void OnError(Exception error)
        {
            OnCompleted();
        }

        public void OnCompleted()
        {
            SetDisconnected();
        }

        /// <summary>
        /// Closing disposes the subscription; any later OnNext calls return early because
        /// IsDisposed is set.
        /// </summary>
        protected override void OnDeactivate(bool close)
        {
            if (close)
            {
                Dispose();
            }
            base.OnDeactivate(close);
        }

        private void SetDisconnected()
        {
            SetConnection(RdfConnectionState.Disconnected);
            SetMode(RdfWorkModeEnum.Unknown);
            SetState(RdfStateEnum.Unknown);
        }

        /// <summary>
        /// Keeps BeepControlDisabled as the exact inverse, so bindings can use either one.
        /// </summary>
        public bool BeepControlEnabled
        {
            get { return _beepControlEnabled; }
            set
            {
                if (value.Equals(_beepControlEnabled)) return;
                _beepControlEnabled = value;
                BeepControlDisabled = !value;
                NotifyOfPropertyChange(() => BeepControlEnabled);
            }
        }

        public bool BeepControlDisabled
        {
            get { return _beepControlDisabled; }
            set
            {
                if (value == _beepControlDisabled) return;
                _beepControlDisabled = value;
                NotifyOfPropertyChange(() => BeepControlDisabled);
            }
        }

        public bool BeepOff
        {
            get { return _beepOff; } 
            set
            {
                if (Equals(value, _beepOff)) return;
                _beepOff = value; 
                NotifyOfPropertyChange(() => BeepOff);
            }
        }

        /// <summary>
        /// Toggles beeping for the current state. Any later change of State turns beeping back on.
        /// </summary>
        public void SwitchSound()
        {
            BeepControlEnabled = !BeepControlEnabled;
        }

        /// <summary>
        /// The first state is only stored. After that, any change in State re-enables beeping. It
        /// beeps when the state is neither Normal nor the enum's zero value and beeping is enabled,
        /// or whenever the connection is disconnected, whatever the toggle says. Example: Normal
        /// then Warning enables beeping and beeps; after SwitchSound, more Warning states stay
        /// silent until State changes again. Console.Beep blocks the calling thread while it
        /// sounds.
        /// </summary>
        private void BeepControl(RdfState complexStatus)
        {
            if (_prevState == null)
            {
                _prevState = complexStatus;
                return;
            }
            var prev = _prevState.State;
            var curr = complexStatus.State;
            if (curr != prev)
            {
                BeepControlEnabled = true;
            }
            var audibleCondition = curr != RdfStateEnum.Normal && curr !=0 && BeepControlEnabled;
            var notAudibleCondition = complexStatus.ConnectionState == RdfConnectionState.Disconnected;
            if (audibleCondition || notAudibleCondition)
            {
                System.Console.Beep();
            }

            _prevState = complexStatus;
        }

        /// <summary>
        /// The subscription is null for an instance built with the parameterless constructor, hence
        /// the null-conditional call.
        /// </summary>
        public void Dispose()
        {
            _stateSubscribe?.Dispose();
            IsDisposed = true;
        }

        public bool IsDisposed { get; private set; }
    }

    /// <summary>
    /// Exported for composition; it is also created directly by CommonStateViewModel.
    /// </summary>
    [Export]
    public class StateViewModel : PropertyChangedBase, IHaveDisplayName
    {
        private string _displayName;
        private StateEnum _state;
        private string _value;

        /// <summary>
        /// Placeholder text and Unknown state until the owner sets real values. In design mode
        /// only, a timer steps State every second through the first four enum values, wrapping from
        /// 3 back to 0 through the modulo.
        /// </summary>
        public StateViewModel()
        {
            Value = "Норма";
            DisplayName = "Состояние";
            State = StateEnum.Unknown;
            if (Execute.InDesignMode)
            {
                var timer = System.Reactive.Linq.Observable.Timer(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
                timer.Subscribe(_ =>
                {
                    State = (StateEnum)((int)(State + 1) % 4);
                });
            }
        }

        public StateEnum State
        {
            get { return _state; }
            set
            {
                if (value == _state) return;
                _state = value;
                NotifyOfPropertyChange(() => State);
            }
        }

        public string Value
        {
            get { return _value; }
            set
            {
                if (value == _value) return;
                _value = value;
                NotifyOfPropertyChange(() => Value);
            }
        }

        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                if (value == _displayName) return;
                _displayName = value;
                NotifyOfPropertyChange(() => DisplayName);
            }
        }
    }
}
