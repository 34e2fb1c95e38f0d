/*
 * Base view model for a device control window that conducts a collection of widgets plus a right
 * panel. The constructor builds the profile collection and the right panel, subscribes to the
 * window's own event aggregator and to the host trace stream, and ties every registration to the
 * Cancel token. Init must then be awaited: it opens the beacon driver through the subclass's
 * CreateDriver, derives speed and link-quality statistics from the driver's action stream,
 * initializes the right panel and widgets, and loads the state profile. Profiles move in and out
 * through each widget's and the right panel's Load and Save. Closing saves the state profile,
 * reports the exit to the tracer, and disposes, which cancels the token.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using CommonKit;
using KellermanSoftware.CompareNetObjects;
using Net.Services;
using Net.Services.Beacons;
using Net.Services.Trace;
using NLog;
using ElbeBex.Core;
using ElbeBex.Core.Profiles;
using JsonFileStorage = ElbeBex.Core.Profiles.JsonFileStorage;
using ElbeBex.UrbNet;
using DeviceInfo = ElbeBex.UrbNet.DeviceInfo;
using ElbeBex.View;

namespace ElbeBex.RcuV2
{
    public abstract partial class RcuBaseWindowViewModel : Conductor<IWidget>.Collection.AllActive, IDisposable, IHandle<LogMessageEvent>
    {
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private readonly IWindowManager _windowManager;
        private readonly IProfileStorage _profileStorage;
        private readonly IAuthService _authService;
        private readonly TormenoTracer _consoleTracer;
        /// <summary>
        /// Cancelled in Dispose; every subscription and handler registration below is tied to this
        /// token so cancelling it detaches them all at once.
        /// </summary>
        protected CancellationTokenSource Cancel = new CancellationTokenSource();
        /// <summary>
        /// Null until CreateDriver completes inside Init; OnTraceMessage, OnDeactivate and Dispose
        /// all tolerate the null.
        /// </summary>
        private IBeacon _driver;
        private DeviceInfo _info;

        /// <summary>
        /// Window-local aggregator: this view model subscribes itself to receive LogMessageEvent,
        /// and OnTraceMessage publishes onto it.
        /// </summary>
        private readonly EventAggregator _rcuWindowEventAggregator = new EventAggregator();
        protected IEventAggregator WindowEventAggregator { get { return _rcuWindowEventAggregator; } }

        public MenuItem FileMenu { get; } = new MenuItem{IsVisible = false};

        public MenuItem CustomMenu { get; } = new MenuItem {IsVisible = false};

        /// <summary>
        /// Starts true while _isNotBusy starts false, so the two flags agree before Init first
        /// touches them.
        /// </summary>
        private bool _isBusy = true;
        private bool _isNotBusy;
        public string StateMessage
        {
            get { return _stateMessage; }
            set
            {
                if (value == _stateMessage) return;
                _stateMessage = value;
                NotifyOfPropertyChange(() => StateMessage);
            }
        }
        /// <summary>
        /// Keeps IsNotBusy as the inverse; setting IsNotBusy directly does not update IsBusy.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (value == _isBusy) return;
                _isBusy = value;
                IsNotBusy = !value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }

        public bool IsNotBusy
        {
            get { return _isNotBusy; }
            set
            {
                if (value == _isNotBusy) return;
                _isNotBusy = value;
                NotifyOfPropertyChange(() => IsNotBusy);
            }
        }
        private string _stateMessage;
        private readonly LogViewerWindowViewModel _logViewerWindowViewModel = new LogViewerWindowViewModel();
        /// <summary>
        /// Sum of the successful-action counts last emitted by the speed pipeline in Init; the
        /// error pipeline reads it as its denominator.
        /// </summary>
        private int _summ;
        private NetworkStrengthEnum _networkStrength;
        private double _statSpeedHz1;
        private double _statSuccess;
        private string _statToolTip;

        /// <summary>
        /// InitProfiles reads the abstract ProfileType during base construction, so a subclass's
        /// ProfileType must not depend on fields its own constructor sets.
        /// </summary>
        public RcuBaseWindowViewModel(
            IUrbHost host,
            IWindowManager windowManager,
            IProfileStorage profileStorage,
            IAuthService authService,
            IMapService map,
            RcuCTracer rcuTracer,
            TormenoTracer consoleTracer,
            DeviceInfo info,
            string deviceName)
        {
            if (windowManager == null) throw new ArgumentNullException("windowManager");
            if (profileStorage == null) throw new ArgumentNullException("profileStorage");
            if (authService == null) throw new ArgumentNullException("authService");
            _windowManager = windowManager;
            _profileStorage = profileStorage;
            _authService = authService;
            _consoleTracer = consoleTracer;
            _info = info;
            InitProfiles();
            // The right panel gets the window's cancel token, so its work ends when this window is
            // disposed.
            RightPanel = new RightPanelViewModel(windowManager, authService, map, rcuTracer, Cancel.Token, info);
            _logger.Info("User '{0}' open RCU '{1}'", _authService.CurrentUser?.UserName, ProfileType);
            DisplayName = RS.RcuBaseWindowViewModel_Init_DisplayName + " " + deviceName;
            FileMenu.IsVisible = false;
            _rcuWindowEventAggregator.Subscribe(this);
            // Unsubscribing on cancel keeps a disposed window from still handling log events.
            Cancel.Token.Register(() => _rcuWindowEventAggregator.Unsubscribe(this));
            // Trace messages are moved onto the dispatcher thread before OnTraceMessage runs,
            // because it ends in UI-bound property changes.
            TraceHelper.GetTraceService(host).OnMessage
                .ObserveOnDispatcher()
                .Subscribe(OnTraceMessage, Cancel.Token);
            _logViewerWindowViewModel.DisplayName = RS.RcuBaseWindowViewModel_RcuBaseWindowViewModel_LogMessageWindowDisplayName;
            _logViewerWindowViewModel.Items.CollectionChanged += Items_CollectionChanged;

            // Detaches the handler on cancel, since the log viewer model is kept in a field and
            // could otherwise keep raising into a disposed window.
            Cancel.Token.Register(() => _logViewerWindowViewModel.Items.CollectionChanged -= Items_CollectionChanged);
        }

        /// <summary>
        /// When true, Init leaves IsBusy false, so no busy state is shown while loading.
        /// </summary>
        public bool IsDisabledSplashScreen { get; set; }

        /// <summary>
        /// Any failure is logged and shown in an error dialog, not rethrown, so the awaiting caller
        /// always sees a completed task; the finally block always clears the busy state.
        /// </summary>
        public async Task Init(string devicePath)
        {
            try
            {
                IsBusy = !IsDisabledSplashScreen;
                StateMessage = RS.RcuBaseWindowViewModel_Loading_Parameters;
                _driver = await CreateDriver(devicePath, Cancel.Token);
                // Counts successful actions in one-second buckets, and RollingBuffer groups those
                // counts. StatSpeedHz is their mean and _summ their total; for counts [4,6,5],
                // that gives 5 Hz and a total of 15.
                _driver
                    .OnAction
                    .Where(c => c.ActionState == UrbActionState.None)
                    .Select(_ => 1)
                    .Buffer(TimeSpan.FromSeconds(1))
                    .Select(c => c.Sum())
                    .RollingBuffer(TimeSpan.FromSeconds(10))
                    .Subscribe(
                        c =>
                        {
                            StatSpeedHz = c.Average();
                            _summ = c.Sum();
                        },
                        Cancel.Token);
                _driver
                    .OnAction
                    .Where(c => c.ActionState == UrbActionState.Error || c.ActionState == UrbActionState.Timeout || c.ActionState== UrbActionState.DeviceError)
                    .Select(_ => 1)
                    .Buffer(TimeSpan.FromSeconds(1))
                    .Select(c => c.Sum())
                    .RollingBuffer(TimeSpan.FromSeconds(10))
                    .Subscribe(
                        c =>
                        {
                            // Errors, timeouts and device errors are counted the same way and
                            // divided by _summ, capped at 1. For 3 errors against 30 successes,
                            // StatSuccess is 0.9. With _summ 0, any error gives infinity, capped
                            // to 1, so StatSuccess is 0; with no errors either, 0/0 is NaN, which
                            // falls through to Persent0.
                            StatSuccess = 1 - Math.Min(1, c.Sum() / (double)_summ);
                        },
                        Cancel.Token);
                RightPanel.Init(_driver);
                // The widgets initialize concurrently, and the state profile is loaded only after
                // all of them complete.
                await Task.WhenAll(Items.Select(c => c.Init(Cancel.Token)));
                LoadProfile(Profiles.StateProfile);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, string.Format("Init RCUv2 driver error:{0}", ex.Message));
                WindowsManagerExtentions.ShowError(IoC.Get<IWindowManager>(), RS.RcuBaseWindowViewModel_Init_ErrorCaption, RS.RcuBaseWindowViewModel_Init_ErrorMessage, ex);
            }
            finally
            {
                StateMessage = null;
                IsBusy = false;
            }
        }

        public string StatToolTip
        {
            get { return _statToolTip; }
            set
            {
                if (value == _statToolTip) return;
                _statToolTip = value;
                NotifyOfPropertyChange(() => StatToolTip);
            }
        }

        public NetworkStrengthEnum NetworkStrength
        {
            get { return _networkStrength; }
            set
            {
                if (value == _networkStrength) return;
                _networkStrength = value;
                NotifyOfPropertyChange(() => NetworkStrength);
            }
        }

        public void OpenLog()
        {
            IoC.Get<IWindowManager>().ShowWindow(_logViewerWindowViewModel);
        }

        private LogMessageViewModel _lastLogMessage;
        private bool _isNotEmptyLog;

        public LogMessageViewModel LastLogMessage
        {
            get { return _lastLogMessage; }
            set
            {
                if (Equals(value, _lastLogMessage)) return;
                _lastLogMessage = value;
                NotifyOfPropertyChange(() => LastLogMessage);
            }
        }

        /// <summary>
        /// The tooltip shows loss as 1 - success. Strength steps down at 1, 0.7, 0.5 and 0.3: for
        /// example, 0.85 maps to Persent70 and 0.29 to Persent0.
        /// </summary>
        public double StatSuccess
        {
            get { return _statSuccess; }
            set
            {
                if (value.Equals(_statSuccess)) return;
                _statSuccess = value;
                NotifyOfPropertyChange(() => StatSuccess);
                StatToolTip = string.Format(RS.RcuBaseWindowViewModel_StatSuccess_Loss, 1 - StatSuccess);
                if (_statSuccess >= 1)
                    NetworkStrength = NetworkStrengthEnum.Persent100;
                else if (_statSuccess >= 0.7)
                    NetworkStrength = NetworkStrengthEnum.Persent70;
                else if (_statSuccess >= 0.5)
                    NetworkStrength = NetworkStrengthEnum.Persent50;
                else if (_statSuccess >= 0.3)
                    NetworkStrength = NetworkStrengthEnum.Persent30;
                else
                    NetworkStrength = NetworkStrengthEnum.Persent0;
            }
        }

        public double StatSpeedHz
        {
            get { return _statSpeedHz1; }
            set
            {
                if (value.Equals(_statSpeedHz1)) return;
                _statSpeedHz1 = value;
                NotifyOfPropertyChange(() => StatSpeedHz);
            }
        }

        private void OnTraceMessage(TraceMessageInfo message)
        {
            // Messages arriving before Init has set the driver are dropped. Only those for this
            // device's path are republished, and they come back through Handle into the log.
            if (_driver == null) return;
            if (message.ObjectVirtualPath == _driver.DevicePath)
            {
                LogMessageEventHelper.PublishLogMessage(
                    WindowEventAggregator,
                    LogMessageType.Info,
                    string.Format("{0}: {1}=>{2}", message.User, message.Subject, message.Object),
                    message.Text);
            }
        }

        private void Items_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Re-evaluated on every change to the viewer's items, so IsNotEmptyLog tracks adds and
            // removals alike.
            IsNotEmptyLog = _logViewerWindowViewModel.Items.Count > 0;
        }

        public bool IsNotEmptyLog
        {
            get { return _isNotEmptyLog; }
            set
            {
                if (value == _isNotEmptyLog) return;
                _isNotEmptyLog = value;
                NotifyOfPropertyChange(() => IsNotEmptyLog);
            }
        }

        /// <summary>
        /// Receives every LogMessageEvent published on the window aggregator, keeps the newest as
        /// LastLogMessage and appends each one to the viewer.
        /// </summary>
        public void Handle(LogMessageEvent message)
        {
            LastLogMessage = message.Msg;
            _logViewerWindowViewModel.AddMessage(message.Msg);
        }

        #region [ RCU profiles ]

        private void InitProfiles()
        {
            _logger.Trace("Begin init profiles");
            Profiles = new ProfilesCollection(_windowManager, _profileStorage, ProfileType);
            _logger.Debug("Profiles loaded: {0}", string.Join(",", Profiles.Items.Select(c => c.DisplayName)));
        }

        public ProfilesCollection Profiles { get; private set; }

        public abstract string ProfileType { get; }

        /// <summary>
        /// Opens the driver of the window's beacon at the path.
        /// </summary>
        protected abstract Task<IBeacon> CreateDriver(string devicePath, CancellationToken cancelToken);

        /// <summary>
        /// Applies the profile to each widget and then to the right panel. The logging line reads
        /// profile.DisplayName, so the profile must not be null.
        /// </summary>
        public void LoadProfile(ProfileViewModel profile)
        {
            _logger.Info("User '{0}' try load profile '{1}'", AuthService.CurrentUser?.UserName, profile.DisplayName);
            foreach (var c in Items)
            {
                c.Load(profile.Profile);
            }
            RightPanel.Load(profile.Profile);
        }

        public void LoadFormFileProfile()
        {
            var fileName = WindowsManagerExtentions.ShowOpenFileDialog(
                IoC.Get<IWindowManager>(),
                RS.RcuBaseWindowViewModel_LoadFormFileProfile_LoadCaption,
                RS.RcuBaseWindowViewModel_LoadFormFileProfile_LoadDialogFilter);
            // A null file name means the dialog was cancelled.
            if (fileName == null) return;
            _logger.Info("User '{0}' try load profile from '{1}'", AuthService.CurrentUser?.UserName, fileName);
            try
            {
                IProfile profile = new JsonFileStorage.JsonFileProfile(fileName);
                // A profile of another window type throws into the catch below and shows the same
                // error dialog. If a widget's Load throws, the widgets loaded before it keep their
                // new values.
                if (profile.Info.Type != ProfileType)
                    throw new Exception(string.Format(RS.RcuBaseWindowViewModel_LoadFormFileProfile_TypeError, profile.Info.Type, ProfileType));

                foreach (var c in Items)
                {
                    c.Load(profile);
                }
                RightPanel.Load(profile);
            }
            catch (Exception ex)
            {
                _windowManager.ShowError(RS.RcuBaseWindowViewModel_LoadFormFileProfile_ExceptionTitle, RS.RcuBaseWindowViewModel_LoadFormFileProfile_ExceptionText, ex);
            }
        }


        /// <summary>
        /// Asks for a name, and the validator rejects empty text. Then it asks for a path,
        /// suggesting name.json. The chosen full path becomes the profile Id, and every non-null
        /// widget and the right panel write into that file profile.
        /// </summary>
        public void SaveAsFileProfile()
        {
            var profileName = RS.RcuBaseWindowViewModel_SaveProfile_New;
            var discardChange = DialogHelper.ShowTextBoxDialog(_windowManager, RS.RcuBaseWindowViewModel_Title, RS.RcuBaseWindowViewModel_SaveProfile_Caption, ref profileName, s => s.IsEmpty() ? RS.RcuBaseWindowViewModel_SaveProfile_Error : null);
            // The dialog result is compared with true, so a false or null result skips saving.
            if (discardChange == true)
            {
                var fileName = WindowsManagerExtentions.ShowSaveFileDialog(
                    IoC.Get<IWindowManager>(),
                    RS.RcuBaseWindowViewModel_SaveAsFileProfile_Caption,
                    "*.json",
                    RS.RcuBaseWindowViewModel_LoadFormFileProfile_LoadDialogFilter,
                    null,
                    profileName + ".json");
                if (fileName == null) return;
                _logger.Info("User '{0}' try save new profile '{1}' to file '{2}'", AuthService.CurrentUser?.UserName, profileName, fileName);
                var profile = new JsonFileStorage.JsonFileProfile(new ProfileInfo {Id = fileName, Title = profileName, Type = ProfileType});
                foreach (var c in Items.Where(c => c != null))
                {
                    c.Save(profile);
                }
                RightPanel.Save(profile);
            }
        }

        /// <summary>
        /// Creates a new named profile in the collection, then fills it through the private
        /// overload, which also refreshes the list.
        /// </summary>
        public void SaveProfile()
        {
            var profileName = RS.RcuBaseWindowViewModel_SaveProfile_New;
            var discardChange = DialogHelper.ShowTextBoxDialog(_windowManager, RS.RcuBaseWindowViewModel_Title, RS.RcuBaseWindowViewModel_SaveProfile_Caption, ref profileName, s => s.IsEmpty() ? RS.RcuBaseWindowViewModel_SaveProfile_Error : null);
            if (discardChange == true)
            {
                _logger.Info("User '{0}' try save new profile '{1}'", AuthService.CurrentUser?.UserName, profileName);
                var profile = Profiles.Create(profileName);
                SaveProfile(profile);
            }
        }

        /// <summary>
        /// Also used on close with StateProfile, so the window's last state is what Init restores
        /// next time.
        /// </summary>
        private void SaveProfile(ProfileViewModel profile)
        {
            foreach (var c in Items)
            {
                c.Save(profile.Profile);
            }
            RightPanel.Save(profile.Profile);
            Profiles.UpdateProfiles();
        }

        public void OpenProfileFolder()
        {
            Profiles.OpenProfileFolder();
        }

        protected IAuthService AuthService
        {
            get { return _authService; }
        }
        #endregion

        public RightPanelViewModel RightPanel { get; set; }

        /// <summary>
        /// Because this is async void, the caller resumes at the first pending await. Dispose and
        /// base.OnDeactivate run only after PluginExit finishes, and an exception from it is not
        /// seen by the caller.
        /// </summary>
        protected override async void OnDeactivate(bool close)
        {
            if (close)
            {
                SaveProfile(Profiles.StateProfile);
                await _consoleTracer.PluginExit(_authService.CurrentUser.UserName, _driver?.DevicePath, DisplayName);
                Dispose();
            }
            base.OnDeactivate(close);
        }

        /// <summary>
        /// Cancelling first detaches every token-bound subscription and handler before the right
        /// panel, the widgets and the driver are disposed.
        /// </summary>
        public virtual void Dispose()
        {
            _logger.Trace("Dispose current RCU window {0}", ProfileType);

            Cancel.Cancel();
            RightPanel?.Dispose();
            Items.ForEach(c => c.Dispose());
            _driver?.Dispose();
        }
    }
}
