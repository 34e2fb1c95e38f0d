/*
 * Manages one probe device. After Init, it gets the device's probe stream on a background task,
 * subscribes to the stream's message, state and error sequences, and lists the stream's topics as
 * checkable TopicViewModel items. The user picks a policy level, topics and two options; any
 * change sets HasChanges. ConnectAsync closes the current profile and then opens a new one with a
 * random name built from those choices. State updates from the stream set ConnectionStatus, which
 * together with HasChanges decides which of Connect, Reconnect and Disconnect are enabled.
 */
using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Net.Services;
using Net.Services.Drivers;
using Net.Services.Probe;
using NLog;
using TELSAVEL.Net.Services.Probe;
using TELSAVEL.Net.Services.Probe.Model;
using ElbeBex.View;

namespace ElbeBex.Probe
{
    public sealed class ProbeDeviceViewModel : ConductorActiveWithEvents<TopicViewModel>, IDisposable, IEventHanlde<TopicChangedEvent>
    {
        /// <summary>
        /// Sent as the Password of every profile that ConnectAsync opens.
        /// </summary>
        private const int DefaultPassword = 1;
        private readonly IUrbHost _host;
        private readonly DeviceInfo _deviceInfo;
        private readonly CancellationToken _cancel;
        /// <summary>
        /// Assigned only by InitAsync. ConnectAsync and DisconnectAsync use it inside their try
        /// blocks, so any exception they raise ends up in ConnectionErrorMessage.
        /// </summary>
        private IProbeStream _probe;
        private IDisposable _messageSubscribe;
        private ProfileKeeper.eState _connectionStatus;
        private string _description;
        private string _connectionErrorMessage;
        private bool _isError;
        private bool _canReconnect;
        private bool _canConnect;
        private bool _canDisconnect;
        private bool _hasChanges;
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Static, so all device view models draw profile names from one generator.
        /// </summary>
        private static readonly Random NameRandomizer = new Random();
        /// <summary>
        /// Holds one LevelViewModel per EAirPolicyEnum value, in the order Enum.GetValues returns
        /// them, which is sorted by underlying value. Last() in the constructor therefore selects
        /// the member with the largest value.
        /// </summary>
        public IObservableCollection<LevelViewModel> Levels { get; } = new BindableCollection<LevelViewModel>();
        private LevelViewModel _selectedLevel;

        /// <summary>
        /// Setting SelectedLevel here changes it from null, which sets HasChanges to true. A new
        /// instance therefore counts as changed until the first successful ConnectAsync.
        /// </summary>
        public ProbeDeviceViewModel(IUrbHost host, DeviceInfo deviceInfo, CancellationToken cancel)
        {
            if (host == null)
            {
                throw new ArgumentNullException(nameof(host));
            }
            if (deviceInfo == null)
            {
                throw new ArgumentNullException(nameof(deviceInfo));
            }
            DisplayName = deviceInfo.DisplayName;
            _host = host;
            _deviceInfo = deviceInfo;
            _cancel = cancel;

            Description = deviceInfo.Description;
            cancel.Register(Dispose);

            Levels.AddRange(Enum.GetValues(typeof(EAirPolicyEnum)).Cast<EAirPolicyEnum>()
                .Select(e => new LevelViewModel(e)));
            SelectedLevel = Levels.Last();
        }

        private int _messageCount;
        private bool _isMessageCountRefresh;

        private IDisposable _statusSubscribe;

        private IDisposable _errorSubscribe;

        private int _driverErrorCount;
        private string _lastDriverErrorMessage;
        private bool _isDriverErrorCountRefresh;
        /// <summary>
        /// Each device has one log window view model, which collects every OnError entry and is
        /// reused each time OpenErrorLog shows it.
        /// </summary>
        private LogViewerWindowViewModel _deviceErrorLog = new LogViewerWindowViewModel();
        private bool _canOpenErrorLog;

        private bool _ignoreHistory;

        /// <summary>
        /// Both this option and ReplaceOldMessage are copied into the profile config, and changing
        /// either one marks HasChanges. While Online, that enables Reconnect.
        /// </summary>
        public bool IgnoreHistory
        {
            get { return _ignoreHistory; }
            set
            {
                if (value == _ignoreHistory) return;
                _ignoreHistory = value;
                NotifyOfPropertyChange(() => IgnoreHistory);
                HasChanges = true;
            }
        }

        private bool _replaceOldMessage = true;

        public bool ReplaceOldMessage
        {
            get { return _replaceOldMessage; }
            set
            {
                if (value == _replaceOldMessage) return;
                _replaceOldMessage = value;
                NotifyOfPropertyChange(() => ReplaceOldMessage);
                HasChanges = true;
            }
        }

        public bool CanOpenErrorLog
        {
            get { return _canOpenErrorLog; }
            set
            {
                if (value == _canOpenErrorLog) return;
                _canOpenErrorLog = value;
                NotifyOfPropertyChange(() => CanOpenErrorLog);
            }
        }

        /// <summary>
        /// Rebuilds the title from the current DisplayName, which may include a " #handle" suffix,
        /// and then shows the same log instance.
        /// </summary>
        public void OpenErrorLog()
        {
            _deviceErrorLog.DisplayName = ProbeRS.ProbeDeviceViewModel_OpenErrorLog_Log_ + DisplayName;
            IoC.Get<IWindowManager>().ShowWindow(_deviceErrorLog);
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

        public string ConnectionErrorMessage
        {
            get { return _connectionErrorMessage; }
            set
            {
                if (value == _connectionErrorMessage) return;
                _connectionErrorMessage = value;
                NotifyOfPropertyChange(() => ConnectionErrorMessage);
            }
        }

        public bool IsError
        {
            get { return _isError; }
            set
            {
                if (value == _isError) return;
                _isError = value;
                NotifyOfPropertyChange(() => IsError);
            }
        }

        /// <summary>
        /// Only OnStatusUpdate sets this, from the stream's state sequence; each change
        /// re-evaluates which connection actions are enabled.
        /// </summary>
        public ProfileKeeper.eState ConnectionStatus
        {
            get { return _connectionStatus; }
            set
            {
                if (value == _connectionStatus) return;
                _connectionStatus = value;
                NotifyOfPropertyChange(() => ConnectionStatus);

                UpdateButtonVisibility();
            }
        }

        /// <summary>
        /// Set by level, option and topic changes, and cleared only after Open succeeds in
        /// ConnectAsync.
        /// </summary>
        public bool HasChanges
        {
            get { return _hasChanges; }
            set
            {
                if (value == _hasChanges) return;
                _hasChanges = value;
                NotifyOfPropertyChange(() => HasChanges);

                UpdateButtonVisibility();
            }
        }

        public DeviceInfo DeviceInfo => _deviceInfo;

        /// <summary>
        /// The refresh flag is set to true and then back to false, which gives two notifications,
        /// so a binding can react to the pulse while the stored value stays false. Example: the
        /// first error moves the count from 0 to 1 and makes CanOpenErrorLog true.
        /// </summary>
        public int DriverErrorCount
        {
            get { return _driverErrorCount; }
            set
            {
                if (value == _driverErrorCount) return;
                _driverErrorCount = value;
                NotifyOfPropertyChange(() => DriverErrorCount);

                IsDriverErrorCountRefresh = true;
                IsDriverErrorCountRefresh = false;

                CanOpenErrorLog = value != 0;
            }
        }

        public bool IsDriverErrorCountRefresh
        {
            get { return _isDriverErrorCountRefresh; }
            set
            {
                if (value == _isDriverErrorCountRefresh) return;
                _isDriverErrorCountRefresh = value;
                NotifyOfPropertyChange(() => IsDriverErrorCountRefresh);
            }
        }

        /// <summary>
        /// Uses the same refresh pulse as DriverErrorCount. ConnectAsync resets the count to 0,
        /// which raises nothing if it is already 0.
        /// </summary>
        public int MessageCount
        {
            get { return _messageCount; }
            set
            {
                if (value == _messageCount) return;
                _messageCount = value;
                NotifyOfPropertyChange(() => MessageCount);
                IsMessageCountRefresh = true;
                IsMessageCountRefresh = false;
            }
        }

        public bool IsMessageCountRefresh
        {
            get { return _isMessageCountRefresh; }
            set
            {
                if (value == _isMessageCountRefresh) return;
                _isMessageCountRefresh = value;
                NotifyOfPropertyChange(() => IsMessageCountRefresh);
            }
        }

        public string LastDriverErrorMessage
        {
            get { return _lastDriverErrorMessage; }
            set
            {
                if (value == _lastDriverErrorMessage) return;
                _lastDriverErrorMessage = value;
                NotifyOfPropertyChange(() => LastDriverErrorMessage);
            }
        }

        public void Switch()
        {
        }

        /// <summary>
        /// LevelViewModel does not override Equals, so this compares references; choosing the same
        /// entry again leaves HasChanges untouched.
        /// </summary>
        public LevelViewModel SelectedLevel
        {
            get { return _selectedLevel; }
            set
            {
                if (Equals(value, _selectedLevel)) return;
                _selectedLevel = value;
                NotifyOfPropertyChange(() => SelectedLevel);
                HasChanges = true;
            }
        }

        /// <summary>
        /// Returns at once. StartNew with an async delegate completes its outer task at the first
        /// await, and InitAsync reports failures only through IsError and ConnectionErrorMessage.
        /// If the token is already cancelled, the task never starts.
        /// </summary>
        public void Init()
        {
            Task.Factory.StartNew(InitAsync, _cancel, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        private async Task InitAsync()
        {
            try
            {
                _probe = await ProbeStreamHelper.GetProbeStream(_host, _deviceInfo.VirtualPath, _deviceInfo.Vid);
                // ObserveOn(Scheduler.Default) runs OnMessage, OnStatusUpdate and OnError on
                // thread-pool threads rather than on the caller's thread.
                _messageSubscribe = _probe.OnMessage.ObserveOn(Scheduler.Default).Subscribe(OnMessage);
                _statusSubscribe = _probe.OnStateShanged.ObserveOn(Scheduler.Default).Subscribe(OnStatusUpdate);
                _errorSubscribe = _probe.OnError.ObserveOn(Scheduler.Default).Subscribe(OnError);

                // Each topic becomes an activated item; IsChecked starts true, so every topic is
                // selected at first.
                foreach (var topic in _probe.Topics.Select(e => new TopicViewModel(e)))
                {
                    ActivateItem(topic);
                }
            }
            catch (Exception e)
            {
                IsError = true;
                ConnectionErrorMessage = e.Message;
            }
        }

        /// <summary>
        /// Counts the error, keeps its message, and adds an Error entry stamped with local time to
        /// the device's log window.
        /// </summary>
        private void OnError(RuntimeError runtimeError)
        {
            DriverErrorCount++;
            LastDriverErrorMessage = runtimeError.Exception.Message;

            _deviceErrorLog.AddMessage(new LogMessageViewModel()
            {
                DateTime = DateTime.Now,
                Message = runtimeError.Exception.Message,
                Source = _deviceInfo.DisplayName,
                Type = LogMessageType.Error
            });
        }

        /// <summary>
        /// Example: with device name "Dev" and handle 5 the title becomes "Dev #5"; a null handle
        /// leaves just "Dev".
        /// </summary>
        private void OnStatusUpdate(ProbeStreamProfileInfo probeStreamProfileInfo)
        {
            ConnectionStatus = probeStreamProfileInfo.ConnectionState;
            DisplayName = _deviceInfo.DisplayName
                          + (probeStreamProfileInfo.ProfileHandle.HasValue ? " #" + probeStreamProfileInfo.ProfileHandle : string.Empty);
        }

        /// <summary>
        /// Counts the message and passes a NewProbeEvent built from its text to Buble.
        /// </summary>
        private void OnMessage(ProbeMessage probeEventArgs)
        {
            MessageCount++;


            Buble(new NewProbeEvent(probeEventArgs.Message));
        }

        public bool CanConnect
        {
            get { return _canConnect; }
            set
            {
                if (value == _canConnect) return;
                _canConnect = value;
                NotifyOfPropertyChange(() => CanConnect);
            }
        }

        /// <summary>
        /// Starts the same ConnectAsync as Reconnect; CanConnect and CanReconnect decide which of
        /// the two is offered.
        /// </summary>
        public void Connect()
        {
            Task.Factory.StartNew(ConnectAsync, _cancel, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        private async Task ConnectAsync()
        {
            try
            {
                // DisconnectAsync catches its own exceptions, so a failed close sets IsError and
                // Open is still attempted.
                await DisconnectAsync();

                // TopicsIDS is a deferred LINQ query over Items, evaluated whenever Open
                // enumerates it, so it reflects the checked topics at that moment.
                await _probe.Open(new ProbeStreamProfileConfig
                {
                    Password = DefaultPassword,
                    Policy = SelectedLevel.Level,
                    ProfileName = GenerateProfileName(),
                    TopicsIDS = Items.Where(e => e.IsChecked).Select(e => e.Id),
                    ReplaceOldMessage = ReplaceOldMessage,
                    IgnoreHistory = IgnoreHistory
                });

                // Clears the error state and edit flag and restarts the message counter for the
                // new profile.
                IsError = false;
                ConnectionErrorMessage = null;
                HasChanges = false;
                MessageCount = 0;
            }
            catch (Exception e)
            {
                _logger.Error(e, "Error to OpenAndStart probe interface to device {0}", _deviceInfo);

                IsError = true;
                ConnectionErrorMessage = e.Message;
            }
        }

        /// <summary>
        /// Next's upper bound is exclusive, so the name is a decimal number from 0 to 99999998 with
        /// no padding, for example "4821".
        /// </summary>
        private string GenerateProfileName()
        {
            return NameRandomizer.Next(0, 99999999).ToString();
        }

        public bool CanReconnect
        {
            get { return _canReconnect; }
            set
            {
                if (value == _canReconnect) return;
                _canReconnect = value;
                NotifyOfPropertyChange(() => CanReconnect);
            }
        }

        public void Reconnect()
        {
            Task.Factory.StartNew(ConnectAsync, _cancel, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        public bool CanDisconnect
        {
            get { return _canDisconnect; }
            set
            {
                if (value == _canDisconnect) return;
                _canDisconnect = value;
                NotifyOfPropertyChange(() => CanDisconnect);
            }
        }

        public void Disconnect()
        {
            Task.Factory.StartNew(DisconnectAsync, _cancel, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        /// <summary>
        /// Used by Disconnect, as the first step of ConnectAsync, and by Dispose. Success only
        /// clears the error fields; ConnectionStatus changes arrive later through the state
        /// sequence.
        /// </summary>
        private async Task DisconnectAsync()
        {
            try
            {
                await _probe.Close();

                IsError = false;
                ConnectionErrorMessage = null;
            }
            catch (Exception e)
            {
                _logger.Error(e, "Error to Close probe interface to device {0}", _deviceInfo);

                IsError = true;
                ConnectionErrorMessage = e.Message;
            }
        }

        /// <summary>
        /// Called from the ConnectionStatus and HasChanges setters. Caliburn.Micro uses the Can*
        /// properties as guards for the matching Connect, Reconnect and Disconnect actions.
        /// </summary>
        private void UpdateButtonVisibility()
        {
            // Online with edits allows Reconnect; Online without edits allows only Disconnect; Offline
            // allows only Connect; any other state disables all three.
            if (ConnectionStatus == ProfileKeeper.eState.Online && HasChanges)
            {
                CanReconnect = true;
                CanDisconnect = true;
                CanConnect = false;
            }
            else if (ConnectionStatus == ProfileKeeper.eState.Online && !HasChanges)
            {
                CanReconnect = false;
                CanDisconnect = true;
                CanConnect = false;
            }
            else if (ConnectionStatus == ProfileKeeper.eState.Offline)
            {
                CanConnect = true;
                CanDisconnect = false;
                CanReconnect = false;
            }
            else
            {
                CanConnect = false;
                CanDisconnect = false;
                CanReconnect = false;
            }
        }

        /// <summary>
        /// Runs through cancellation of the token and through RemoveItem. Disposing the
        /// subscriptions first stops further stream events from reaching the handlers.
        /// </summary>
        public void Dispose()
        {
            // Close starts here without the shared token; the stream is disposed only after it ends.
            _messageSubscribe?.Dispose();
            _statusSubscribe?.Dispose();
            _errorSubscribe?.Dispose();
            // The local copy makes sure the continuation disposes the stream instance read here.
            var probe = _probe;
            if (probe == null) return;
            DisconnectAsync().ContinueWith(t => probe.Dispose(), TaskScheduler.Default);
        }

        /// <summary>
        /// Any change to a topic's check box makes the current profile out of date, which enables
        /// Reconnect while Online.
        /// </summary>
        public void Hanlde(TopicChangedEvent message)
        {
            HasChanges = true;
        }
    }
}
