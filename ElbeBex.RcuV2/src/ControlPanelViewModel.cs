/*
 * Drives a panel of three commands that switch a device between kit 1, kit 2 and off, and keeps
 * the enabled, state and action flags in step with status samples. Init must run first: it stores
 * the driver, window manager, auth service, map and tracer and sets _isInit, and every status
 * sample and command checks that flag first. OnNext maps each ComplexStatus sample to one of six
 * Set* methods, and each of these rewrites every flag together. On1, On2 and Off run their async
 * bodies on a long-running task. Each body logs and traces the user's command, sends it through
 * RcuCDriverHelper, then marks it in progress until the next sample overwrites the flags.
 * IsEnabled follows whether the current user holds the switching permission and is refreshed on
 * each user change.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Caliburn.Micro;
using NLog;
using ElbeBex.Core;
using ElbeBex.RcuV2.Annotations;
using ElbeBex.View;
using CommonKit;
using Net.Services;
using Net.Services.Beacons;
using Net.Services.Rcu;
using Net.Services.Trace;

namespace ElbeBex.RcuV2
{
    public class ControlPanelViewModel : Screen, IObserver<Sample<ComplexStatus>>, IDisposable
    {
        #region private fields

        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private IRcuCDriver _rcu;
        private IWindowManager _windowManager;
        private IAuthService _authService;
        private bool _canOn1;
        private bool _isOn1;
        private bool _canOn2;
        private bool _isOn2;
        private bool _canOff;
        private bool _isOff;
        /// <summary>
        /// Stays false until Init has checked and stored its dependencies; while it is false,
        /// OnNext, On1Async, On2Async and OffAsync return at once without touching any flag.
        /// </summary>
        private bool _isInit;
        private bool _isInProgress;
        private bool _isOn1Action;
        private bool _isOn2Action;
        private bool _isOffAction;
        private bool _isEnabled;
        private string _on1Title;
        private string _on2Title;
        private string _offTitle;
        private IMapService _map;
        private RcuCTracer _trace;
        private bool _isNoReservation;
        private string _onTitle;

        #endregion

        /// <summary>
        /// Throws ArgumentNullException for a null driver, window manager, auth service, map or
        /// tracer before anything is stored; card is read only for its Kits value. The body
        /// contains no await, so it completes synchronously.
        /// </summary>
        public async void Init(IRcuCDriver rcu, Card card, IWindowManager windowManager, IAuthService authService, IMapService map, [NotNull] RcuCTracer trace)
        {
            if (rcu == null) throw new ArgumentNullException(@"rcu");
            if (windowManager == null) throw new ArgumentNullException(@"windowManager");
            if (authService == null) throw new ArgumentNullException(@"authService");
            if (map == null) throw new ArgumentNullException(@"map");
            if (trace == null) throw new ArgumentNullException(@"trace");
            _map = map;
            _rcu = rcu;
            _windowManager = windowManager;
            _authService = authService;
            _isInit = true;
            _trace = trace;

            // Only this line ever sets IsNoReservation, and only to true when card.Kits equals
            // EReserveCapsEnum.Empty; otherwise it keeps its default of false.
            if (card.Kits == EReserveCapsEnum.Empty) IsNoReservation = true;
            OnTitle = RS.ControlPanelViewModel_On;
            On1Title = RS.ControlPanelViewModel_On1;
            On2Title = RS.ControlPanelViewModel_On2;
            OffTitle = RS.ControlPanelViewModel_Off;

            // Subscribing and then calling UpdateUser directly makes IsEnabled reflect the user
            // already signed in, not only users reported by later change events.
            _authService.OnUserChanged.Subscribe(UpdateUser);
            UpdateUser(_authService.CurrentUser);
        }

        protected virtual void UpdateUser(UserInfo user)
        {
            // The user argument is not read; the auth service checks "SwitchKitsPermission" for
            // its own current user, and IsEnabled takes the result.
            IsEnabled = _authService.Accept("SwitchKitsPermission");
        }

        #region Implementation of IObserver<in Sample<ComplexStatus>>

        public void OnNext(Sample<ComplexStatus> value)
        {
            if (!_isInit) return;
            // An error sample sets every Can, Is and Action flag and IsInProgress to false, and
            // they stay that way until a valid sample arrives.
            if (value.IsError) { SetAllControlsToUnavailable(); return; }

            switch (value.Value.State)
            {
                case ComplexStateEnum.Off:
                    SetAllKitsNotActive();
                    break;
                case ComplexStateEnum.On:
                    // Any kit 1 state other than Run1 counts as kit 2 being active: with State On
                    // and Kit1.State not Run1, SetKit2Active runs.
                    if (value.Value.Kit1.State == KitStateEnum.Run1) SetKit1Active();
                    else SetKit2Active();
                    break;
                // The transition states disable all three commands and set IsInProgress. On1ToOn2
                // marks kit 1, On2ToOn1 marks kit 2 and OnOrOff marks off.
                case ComplexStateEnum.On1ToOn2:
                    SetKit1Activating();
                    break;
                case ComplexStateEnum.On2ToOn1:
                    SetKit2Activating();
                    break;
                case ComplexStateEnum.OnOrOff:
                    SetOffActivating();
                    break;
                default:
                    // A state outside the five handled values throws from OnNext, so a new
                    // ComplexStateEnum member needs its own case here.
                    throw new ArgumentOutOfRangeException();
            }
        }

        public bool IsNoReservation
        {
            get { return _isNoReservation; }
            set
            {
                // Setters in this class compare with the stored value and raise PropertyChanged
                // only on a real change, so a repeated identical sample causes no notifications.
                if (value == _isNoReservation) return;
                _isNoReservation = value;
                NotifyOfPropertyChange(() => IsNoReservation);
            }
        }

        public string OnTitle
        {
            get { return _onTitle; }
            set
            {
                if (value == _onTitle) return;
                _onTitle = value;
                NotifyOfPropertyChange(() => OnTitle);
            }
        }

        public string On1Title
        {
            get { return _on1Title; }
            set
            {
                if (value == _on1Title) return;
                _on1Title = value;
                NotifyOfPropertyChange(() => On1Title);
            }
        }

        public string On2Title
        {
            get { return _on2Title; }
            set
            {
                if (value == _on2Title) return;
                _on2Title = value;
                NotifyOfPropertyChange(() => On2Title);
            }
        }

        public string OffTitle
        {
            get { return _offTitle; }
            set
            {
                if (value == _offTitle) return;
                _offTitle = value;
                NotifyOfPropertyChange(() => OffTitle);
            }
        }

        public bool IsInProgress
        {
            get { return _isInProgress; }
            set
            {
                if (value == _isInProgress) return;
                _isInProgress = value;
                NotifyOfPropertyChange(() => IsInProgress);
            }
        }

        /// <summary>
        /// Each Set* method assigns all three Can flags, all three Is flags, all three Action flags
        /// and IsInProgress, so the resulting flags depend only on the latest sample and never on
        /// the previous state.
        /// </summary>
        private void SetAllControlsToUnavailable()
        {
            CanOn1 = CanOn2 = CanOff = false;
            IsOn1 = IsOn2 = IsOff = false;
            IsInProgress = IsOn2Action = IsOffAction = IsOn1Action = false;
        }

        private void SetKit1Activating()
        {
            IsInProgress = true;
            CanOn1 = CanOn2 = CanOff = false;
            IsOn1 = true;
            IsOn2 = IsOff = false;
            IsOn1Action = true;
            IsOn2Action = IsOffAction = false;
        }

        private void SetKit2Activating()
        {
            IsInProgress = true;
            CanOn1 = CanOn2 = CanOff = false;
            IsOn1 = false;
            IsOn2 = true;
            IsOff = false;
            IsOn2Action = true;
            IsOn1Action = IsOffAction = false;
        }

        private void SetOffActivating()
        {
            CanOn1 = CanOn2 = CanOff = false;
            IsOn1 = IsOn2 = false;
            IsOff = true;
            IsOffAction = true;
            IsOn1Action = IsOn2Action = false;
            IsInProgress = true;
        }

        /// <summary>
        /// Steady states enable all three commands, including the one for the kit that is already
        /// active, and clear every Action flag and IsInProgress.
        /// </summary>
        private void SetKit1Active()
        {
            CanOn1 = CanOn2 = CanOff = true;
            IsOn1 = true;
            IsOn2 = IsOff = false;
            IsOn2Action = IsOffAction = IsOn1Action = false;
            IsInProgress = false;
        }

        private void SetKit2Active()
        {
            CanOn1 = CanOn2 = CanOff = true;
            IsOn1 = false;
            IsOn2 = true;
            IsOff = false;
            IsOn2Action = IsOffAction = IsOn1Action = false;
            IsInProgress = false;
        }

        private void SetAllKitsNotActive()
        {
            CanOn1 = CanOn2 = CanOff = true;
            IsOn1 = IsOn2 = false;
            IsOff = true;
            IsOn2Action = IsOffAction = IsOn1Action = false;
            IsInProgress = false;
        }

        /// <summary>
        /// Under Caliburn.Micro's naming convention, CanOn1 guards the On1 action, so On1 can be
        /// invoked only while this is true; CanOn2 and CanOff guard On2 and Off in the same way.
        /// </summary>
        public bool CanOn1
        {
            get { return _canOn1; }
            set
            {
                if (value == _canOn1) return;
                _canOn1 = value;
                NotifyOfPropertyChange(() => CanOn1);
            }
        }

        public bool IsOn1
        {
            get { return _isOn1; }
            set
            {
                if (value == _isOn1) return;
                _isOn1 = value;
                NotifyOfPropertyChange(() => IsOn1);
            }
        }

        public bool IsOn1Action
        {
            get { return _isOn1Action; }
            set
            {
                if (value == _isOn1Action) return;
                _isOn1Action = value;
                NotifyOfPropertyChange(() => IsOn1Action);
            }
        }

        /// <summary>
        /// StartNew receives the async void On1Async as a plain action, so the returned task ends
        /// at On1Async's first yielding await, not when the command completes.
        /// </summary>
        public void On1() { Task.Factory.StartNew(On1Async, TaskCreationOptions.LongRunning); }

        public async void On1Async()
        {
            if (!_isInit) return;
            try
            {
                // Logging and tracing run before the command, so an exception from the trace stops
                // the command from being sent and goes to the error dialog below.
                await LogUserAction(ECommandEnum.ActivateKit1);
                await RcuCDriverHelper.ControlOn1(_rcu);

                // These flags are set only after the driver call returns, and whatever the next
                // status sample maps to overwrites them.
                IsInProgress = true;
                IsOn1Action = true;
            }
            catch (Exception ex)
            {
                // Every exception from logging, tracing or the driver ends here as an error
                // dialog, because the async void method has no caller that could observe it.
                _windowManager.ShowError(RS.ControlPanelViewModel_On1_Caption, RS.ControlPanelViewModel_On1_Error, ex);
            }
        }

        public bool CanOn2
        {
            get { return _canOn2; }
            set
            {
                if (value == _canOn2) return;
                _canOn2 = value;
                NotifyOfPropertyChange(() => CanOn2);
            }
        }

        public bool IsOn2
        {
            get { return _isOn2; }
            set
            {
                if (value == _isOn2) return;
                _isOn2 = value;
                NotifyOfPropertyChange(() => IsOn2);
            }
        }

        public bool IsOn2Action
        {
            get { return _isOn2Action; }
            set
            {
                if (value == _isOn2Action) return;
                _isOn2Action = value;
                NotifyOfPropertyChange(() => IsOn2Action);
            }
        }

        public void On2() { Task.Factory.StartNew(On2Async, TaskCreationOptions.LongRunning); }

        public async void On2Async()
        {
            if (!_isInit) return;
            try
            {
                // Same order as On1Async: the command is logged and traced first, then sent with
                // ControlOn2.
                await LogUserAction(ECommandEnum.ActivateKit2);
                await RcuCDriverHelper.ControlOn2(_rcu);

                IsInProgress = true;
                IsOn2Action = true;
            }
            catch (Exception ex)
            {
                _windowManager.ShowError(RS.ControlPanelViewModel_On1_Caption, RS.ControlPanelViewModel_On2_Error, ex);
            }
        }


        /// <summary>
        /// Writes an Info log line with the device id looked up from the map and the user's name,
        /// then awaits the tracer with the current user's name, the device path and the command.
        /// Callers await this before they send the command.
        /// </summary>
        private async Task LogUserAction(ECommandEnum action)
        {
          _logger.Info($"{_map.GetDeviceId(_rcu?.DevicePath)}: User '{_authService.GetUserName()}' send command '{action}' to device");
          await _trace.TraceCommand(_authService.CurrentUser.UserName, _rcu.DevicePath, action);
        }


        public bool CanOff
        {
            get { return _canOff; }
            set
            {
                if (value == _canOff) return;
                _canOff = value;
                NotifyOfPropertyChange(() => CanOff);
            }
        }

        public bool IsOff
        {
            get { return _isOff; }
            set
            {
                if (value == _isOff) return;
                _isOff = value;
                NotifyOfPropertyChange(() => IsOff);
            }
        }

        public bool IsOffAction
        {
            get { return _isOffAction; }
            set
            {
                if (value == _isOffAction) return;
                _isOffAction = value;
                NotifyOfPropertyChange(() => IsOffAction);
            }
        }

        public void Off() { Task.Factory.StartNew(OffAsync, TaskCreationOptions.LongRunning); }

        /// <summary>
        /// Unlike On1Async and On2Async this method is private, so only Off reaches it.
        /// </summary>
        private async void OffAsync()
        {
            if (!_isInit) return;

            try
            {
                await LogUserAction(ECommandEnum.ActivateOff);
                // Same order again: the command is traced first, then ControlOff runs, then the
                // off transition is marked in progress.
                await RcuCDriverHelper.ControlOff(_rcu);

                IsInProgress = true;
                IsOffAction = true;
            }
            catch (Exception ex)
            {
                _windowManager.ShowError(RS.ControlPanelViewModel_On1_Caption, RS.ControlPanelViewModel_Off_Error, ex);
            }
        }

        /// <summary>
        /// Only UpdateUser sets this, from the permission check; it does not depend on the Can*
        /// guards, which follow device state.
        /// </summary>
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (value == _isEnabled) return;
                _isEnabled = value;
                NotifyOfPropertyChange(() => IsEnabled);
            }
        }

        #endregion

        #region Implementation of IObserver

        public void OnError(Exception error) { }

        public void OnCompleted() { }

        #endregion

        #region Implementation of IDisposable

        public void Dispose() { }

        #endregion
    }
}
