/*
 * View model for a panel that switches a device's kits on and off and toggles service mode through
 * an IRcuDriver. The constructor subscribes to the driver's Status stream twice. Each
 * ComplexStatus goes through UpdateComplexState, which rewrites the CanOn1/CanOn2/CanOff and
 * IsOn1/IsOn2/IsOff flags bound by the view, and a projected stream delivers the Mode values. On1,
 * On2 and Off share InternalSwitch, which raises IsActionInProgress during the driver call so
 * status updates that arrive meanwhile keep every button locked. IsEnable follows the current
 * user's SwitchKitsPermission.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reactive.Linq;
using NLog;
using ElbeBex.Core;
using ElbeBex.Core.Extentions;
using ElbeBex.UrbNet;
using Caliburn.Micro;
using ElbeBex.DeviceBrowser;
using ElbeBex.View;
using IWindowManager = Caliburn.Micro.IWindowManager;

namespace ElbeBex.Rcu
{
    /// <summary>
    /// Implementing IObserver for both ComplexStatus and ModeEnum lets one instance subscribe to
    /// both streams. The element type of each stream selects the OnNext overload.
    /// </summary>
    public class SwitchingKitsViewModel : Screen, IObserver<ComplexStatus>, IObserver<ModeEnum>, IDisposable
    {
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private readonly IRcuDriver _rcuDriver;
        private ModeEnum _mode;
        private IDisposable _modeSubscribe;
        private IDisposable _statusSubscribe;
        private IDisposable _permissionSubscribe;
        private readonly IDeviceAppLink _deviceAppLink;
        private bool _isActionInProgress;
        private bool _canOn1;
        private bool _isOn1;
        private bool _canOn2;
        private bool _isOn2;
        private bool _canOff;
        private bool _isOff;
        private bool _isInService;
        private bool _canSwitchService;
        private bool _isEnable;

        public SwitchingKitsViewModel(IRcuDriver rcuDriver)
        {
            // Resolves every IDeviceAppLink export and keeps the first CfgComplexDeviceLink. If
            // none is registered, _deviceAppLink is null, UpdateCanExecuteState and RunSettings
            // return early, and CanRunSettings stays false.
            var list = IoC.GetAllInstances(typeof(IDeviceAppLink)).Cast<IDeviceAppLink>();
            _deviceAppLink = list.FirstOrDefault(s => s is Cfg.CfgComplexDeviceLink);
            _rcuDriver = rcuDriver;
            // CanSwitchService is cleared only while SwitchService's driver call is pending.
            CanSwitchService = true;

            _statusSubscribe = _rcuDriver.Status.Subscribe(this);
            // Select projects each status to its Mode value, which then arrives at
            // OnNext(ModeEnum).
            _modeSubscribe = _rcuDriver.Status.Select(s => s.Mode.Value).Subscribe(this);

            // IsEnable is re-evaluated on every user change. The direct call below sets it for the
            // user already current, whether or not OnUserChanged emits on subscription.
            _permissionSubscribe = IoC.Get<IAuthService>().OnUserChanged.Subscribe(UpdatePermissions);
            UpdatePermissions(IoC.Get<IAuthService>().CurrentUser);
            // UpdateCanExecuteState is async void, so the constructor returns before the device
            // lookup ends and CanRunSettings stays false until it does.
            UpdateCanExecuteState();
        }

        private void UpdatePermissions(UserInfo info)
        {
            // The UserInfo argument is not used; Accept checks whoever the auth service holds as
            // the current user.
            IsEnable = IoC.Get<IAuthService>().Accept(SwitchKitsPermission.ID);
        }

        public bool IsEnable
        {
            get { return _isEnable; }
            set
            {
                if (value.Equals(_isEnable))
                    return;
                _isEnable = value;
                NotifyOfPropertyChange(() => IsEnable);
            }
        }

        /// <summary>
        /// Assigning DisplayName stores the value in the base class, but this getter always returns
        /// the fixed caption.
        /// </summary>
        public override string DisplayName
        {
            get { return "Управление"; }
            set { base.DisplayName = value; }
        }

        /// <summary>
        /// Checks run in priority order and the first match wins: busy or invalid status locks
        /// everything, a transition state (On1Action, On2Action, Off) shows its target with buttons
        /// disabled, and only a settled status allows new commands.
        /// </summary>
        private void UpdateComplexState(ComplexStatus newValue)
        {
            // IsInService is set before the busy and validity checks, so it follows Mode even
            // while the buttons are locked. Service and LocalControl both count as in service.
            IsInService = newValue.Mode.Value == ModeEnum.Service || newValue.Mode.Value == ModeEnum.LocalControl;
            if (IsActionInProgress)
            {
                SetAllControlsToUnavailable();
                return;
            }

            if (!newValue.IsValid)
            {
                SetAllControlsToUnavailable();
                return;
            }

            if (newValue.State.Value == ComplexStateEnum.On1Action)
            {
                SetKit1Activating();
                return;
            }

            if (newValue.State.Value == ComplexStateEnum.On2Action)
            {
                SetKit2Activating();
                return;
            }

            if (newValue.State.Value == ComplexStateEnum.Off)
            {
                SetOffActivating();
                return;
            }

            // Kit1 is tested before Kit2, so if both report Active the view shows kit 1. For
            // example, a valid status with no transition state, Kit1 not Active and Kit2 Active
            // reaches SetKit2Active: all three buttons are enabled and only IsOn2 is set.
            if (newValue.Kit1.State.Value == KitStateEnum.Active)
            {
                SetKit1Active();
                return;
            }

            if (newValue.Kit2.State.Value == KitStateEnum.Active)
            {
                SetKit2Active();
                return;
            }

            // Reached for a valid, settled status in which neither kit is Active. Off is shown as
            // selected and every command stays available.
            SetAllKitsNotActive();
        }

        public bool CanSwitchService
        {
            get { return _canSwitchService; }
            set
            {
                if (value.Equals(_canSwitchService))
                    return;
                _canSwitchService = value;
                NotifyOfPropertyChange(()=>CanSwitchService);
            }
        }

        /// <summary>
        /// The view binds this command. It sends the current IsInService to ChangeSettingsMode,
        /// logs any errors, and restores CanSwitchService in finally. IsInService itself changes
        /// only when a later status reports a new Mode.
        /// </summary>
        public async void SwitchService()
        {
            try
            {
                CanSwitchService = false;
                await _rcuDriver.ChangeSettingsMode(IsInService);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error switch service state complex command");
            }
            finally
            {
                CanSwitchService = true;
            }
        }

        public bool IsInService
        {
            get { return _isInService; }
            set
            {
                if (value.Equals(_isInService))
                    return;
                _isInService = value;
                NotifyOfPropertyChange(()=>IsInService);
            }
        }

        /// <summary>
        /// Each Set helper writes all six flags, so the result never depends on the previous state.
        /// </summary>
        private void SetAllControlsToUnavailable()
        {
            CanOn1 = false;
            CanOn2 = false;
            CanOff = false;
            IsOn1 = false;
            IsOn2 = false;
            IsOff = false;
        }

        private void SetKit1Activating()
        {
            CanOn1 = false;
            CanOn2 = false;
            CanOff = false;
            IsOn1 = true;
            IsOn2 = false;
            IsOff = false;
        }

        private void SetKit2Activating()
        {
            CanOn1 = false;
            CanOn2 = false;
            CanOff = false;
            IsOn1 = false;
            IsOn2 = true;
            IsOff = false;
        }

        /// <summary>
        /// Used when State reports Off. Off is shown as selected with every command disabled,
        /// unlike SetAllKitsNotActive, where the commands stay enabled.
        /// </summary>
        private void SetOffActivating()
        {
            CanOn1 = false;
            CanOn2 = false;
            CanOff = false;
            IsOn1 = false;
            IsOn2 = false;
            IsOff = true;
        }

        private void SetKit1Active()
        {
            CanOn1 = true;
            CanOn2 = true;
            CanOff = true;

            IsOn1 = true;
            IsOn2 = false;
            IsOff = false;
        }

        private void SetKit2Active()
        {
            CanOn1 = true;
            CanOn2 = true;
            CanOff = true;

            IsOn1 = false;
            IsOn2 = true;
            IsOff = false;
        }

        private void SetAllKitsNotActive()
        {
            CanOn1 = true;
            CanOn2 = true;
            CanOff = true;

            IsOn1 = false;
            IsOn2 = false;
            IsOff = true;
        }

        /// <summary>
        /// The busy flag is raised before the controls are locked, so any status that arrives
        /// during the command also locks them through UpdateComplexState's first check.
        /// </summary>
        private void SetToBusyState()
        {
            IsActionInProgress = true;
            SetAllControlsToUnavailable();
        }

        /// <summary>
        /// Controls are not re-enabled here. They stay locked until the next ComplexStatus arrives
        /// and UpdateComplexState recomputes them.
        /// </summary>
        private void SetToNotBusyState()
        {
            IsActionInProgress = false;
        }

        public bool IsActionInProgress
        {
            get { return _isActionInProgress; }
            set
            {
                if (value == _isActionInProgress) return;
                _isActionInProgress = value;
                NotifyOfPropertyChange(()=>IsActionInProgress);
            }
        }

        public bool CanOn1
        {
            get { return _canOn1; }
            set
            {
                if (value == _canOn1) return;
                _canOn1 = value;
                NotifyOfPropertyChange(()=>CanOn1);
            }
        }

        public bool IsOn1
        {
            get { return _isOn1; }
            set
            {
                if (value == _isOn1) return;
                _isOn1 = value;
                NotifyOfPropertyChange(()=>IsOn1);
            }
        }

        public System.Threading.Tasks.Task On1()
        {
            return InternalSwitch(SwitchCommand.SwitchOn1);
        }

        /// <summary>
        /// Shared by On1, On2 and Off. Driver exceptions are logged and not rethrown, so the
        /// returned Task completes normally even when switching fails, and finally clears the busy
        /// flag either way.
        /// </summary>
        private async System.Threading.Tasks.Task InternalSwitch(SwitchCommand cmd)
        {
            try
            {
                SetToBusyState();
                await _rcuDriver.Switch(cmd, false);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error switch complex {0} command".FormatWith(cmd));
            }
            finally
            {
                SetToNotBusyState();
            }
        }

        public bool CanOn2
        {
            get { return _canOn2; }
            set
            {
                if (value == _canOn2) return;
                _canOn2 = value;
                NotifyOfPropertyChange(()=>CanOn2);
            }
        }

        public bool IsOn2
        {
            get { return _isOn2; }
            set
            {
                if (value == _isOn2) return;
                _isOn2 = value;
                NotifyOfPropertyChange(()=>IsOn2);
            }
        }

        public System.Threading.Tasks.Task On2()
        {
            return InternalSwitch(SwitchCommand.SwitchOn2);
        }

        public bool CanOff
        {
            get { return _canOff; }
            set
            {
                if (value == _canOff) return;
                _canOff = value;
                NotifyOfPropertyChange(()=>CanOff);
            }
        }

        public bool IsOff
        {
            get { return _isOff; }
            set
            {
                if (value == _isOff) return;
                _isOff = value;
                NotifyOfPropertyChange(()=>IsOff);
            }
        }

        public System.Threading.Tasks.Task Off()
        {
            return InternalSwitch(SwitchCommand.SwitchOff);
        }

        /// <summary>
        /// Enables the settings command only if the CfgComplexDeviceLink both accepts the device
        /// (CheckDevice) and allows execution (CanExecute). A failed lookup is logged and leaves
        /// CanRunSettings unchanged.
        /// </summary>
        private async void UpdateCanExecuteState()
        {
            if (_deviceAppLink == null)
                return;

            try
            {
                var service = UrbNetService.Instance;
                var deviceInfo = await service.GetMap().GetDevice(_rcuDriver.DevicePath);

                CanRunSettings = _deviceAppLink.CheckDevice(deviceInfo) && _deviceAppLink.CanExecute(deviceInfo);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error checking settings availability");
            }
        }

        private bool _canRunSettings;

        public bool CanRunSettings
        {
            get { return _canRunSettings; }
            set
            {
                if (value.Equals(_canRunSettings))
                    return;
                _canRunSettings = value;
                NotifyOfPropertyChange(()=>CanRunSettings);
            }
        }

        /// <summary>
        /// Looks the device up again at click time, then passes it to the link's Execute. Failures
        /// are logged only.
        /// </summary>
        public async void RunSettings()
        {
            if (_deviceAppLink == null)
                return;

            try
            {
                var service = UrbNetService.Instance;
                var deviceInfo = await service.GetMap().GetDevice(_rcuDriver.DevicePath);

                _deviceAppLink.Execute(deviceInfo);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error run settings");
            }
        }

        public void OnNext(ComplexStatus value)
        {
            UpdateComplexState(value);
        }

        /// <summary>
        /// Keeps the latest Mode from the projected stream.
        /// </summary>
        public void OnNext(ModeEnum value)
        {
            _mode = value;
        }

        /// <summary>
        /// Errors and completion from either stream are ignored, so the panel keeps its last state
        /// if Status stops.
        /// </summary>
        public void OnError(Exception error)
        {
        }

        public void OnCompleted()
        {
            
        }

        /// <summary>
        /// Ends both Status subscriptions, after which no ComplexStatus or ModeEnum reaches this
        /// instance.
        /// </summary>
        public void Dispose()
        {
            _modeSubscribe.Dispose();
            _statusSubscribe.Dispose();
        }
    }
}
