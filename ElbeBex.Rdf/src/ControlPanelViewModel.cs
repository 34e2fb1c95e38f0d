/*
 * Runs a device's on/off switching panel. On and Off each send a switch command through IRcuDriver
 * on a background task. Status updates from the driver decide whether the view shows the kit as
 * on, off, switching or unavailable. The integer _action acts as a gate that lets only one command
 * be sent at a time; OnNext also sets it while the device reports a transition. The IsEnabled flag
 * comes from an IAuthService permission check, made once at construction and again on each user
 * change.
 */
using System;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using Caliburn.Micro;
using NLog;
using ElbeBex.Core;
using ElbeBex.UrbNet;
using JetBrains.Annotations;
using System.Threading;
using System.Threading.Tasks;
using System.Linq.Expressions;
using Net.Services;
using Net.Services.Trace;
using ElbeBex.View;

namespace ElbeBex.Rdf
{
    /// <summary>
    /// Implements IObserver&lt;ComplexStatus&gt; itself, so its own OnNext and OnError are the
    /// handlers the constructor attaches to the driver's status stream.
    /// </summary>
    public class ControlPanelViewModel : Screen, IObserver<ComplexStatus>, IDisposable
    {
        private readonly IDisposable _statusSubscribe;
        private readonly IRcuDriver _driver;
        private readonly IWindowManager _windowManager;
        private readonly IAuthService _authService;
        private readonly RcuCTracer _trace;
        private readonly NLog.Logger _logger = LogManager.GetCurrentClassLogger();
        private readonly IMapService _map;

        /// <summary>
        /// Arguments are checked in the order driver, windowManager, authService, trace, map, so
        /// the first null one is named in the exception, and nothing is subscribed before all
        /// checks pass.
        /// </summary>
        public ControlPanelViewModel(IRcuDriver driver, IWindowManager windowManager, IAuthService authService, IMapService map, [NotNull] RcuCTracer trace)
        {
            if (driver == null)
            {
                throw new ArgumentNullException(nameof(driver));
            }
            if (windowManager == null)
            {
                throw new ArgumentNullException(nameof(windowManager));
            }
            if (authService == null)
            {
                throw new ArgumentNullException(nameof(authService));
            }
            if (trace == null)
            {
                throw new ArgumentNullException(nameof(trace));
            }
            if (map == null)
            {
                throw new ArgumentNullException(nameof(map));
            }
            _windowManager = windowManager;
            _authService = authService;
            // Set before the status subscription, so the _isInit guards in On, Off and OnNext pass
            // from the first status on.
            _isInit = true;
            _trace = trace;
            _map = map;
            UpdateUser(_authService.CurrentUser);
            _authService.OnUserChanged.Subscribe(UpdateUser);

            _driver = driver;

            OnTitle = "ВКЛ";
            OffTitle = "ВЫКЛ";

            // ObserveOnDispatcher delivers statuses on the dispatcher thread, so OnNext updates
            // the bound properties there.
            _statusSubscribe = _driver.Status.ObserveOnDispatcher().Subscribe(OnNext, OnError);
        }

        /// <summary>
        /// Backing fields for the bindable properties below, except _isInit, which only gates On,
        /// Off and OnNext.
        /// </summary>
        private bool _canOn;
        private bool _isOn;
        private bool _canOff;
        private bool _isOff;
        private bool _isInit;
        private bool _isOffAction;
        private bool _isInProgress;
        private bool _isOnAction;
        private string _onTitle;
        private string _offTitle;
        private bool _isEnabled;
        

        /// <summary>
        /// Does nothing when a command is already running, a transition is shown or the kit is
        /// already on; otherwise it starts OnAsync on a long-running task and returns at once.
        /// Caliburn.Micro treats CanOn as the guard for an action bound to On, but this method does
        /// not read CanOn itself.
        /// </summary>
        public void On()
        {
            if (!_isInit || IsInProgress || IsOffAction || IsOnAction || IsOn)
                return;

            Task.Factory.StartNew(OnAsync, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Command gate, read and written only through Interlocked: 0 when idle, 1 while a command
        /// is being sent or the device reports a transition.
        /// </summary>
        private int _action;

        private async void OnAsync()
        {
            try
            {
                // Takes the gate only if it is 0; otherwise the method returns without raising
                // flags or sending anything.
                if (Interlocked.CompareExchange(ref _action, 1, 0) != 0)
                    return;

                IsInProgress = true;
                IsOnAction = true;

                // The trace is awaited before the command, so a failed trace skips the switch and
                // goes to the catch blocks.
                await LogUserAction(ECommandEnum.On);

                // IsInProgress and IsOnAction stay set after this returns normally. Only a SwitchedOn
                // or SwitchingOff status clears them; a failed command clears them below.
                await _driver.Switch(SwitchCommand.SwitchOn1, false);
            }
            catch (NullReferenceException)
            {
                // Null-reference and timeout failures only reset the flags; they show no dialog.
                IsInProgress = IsOnAction = false;
            }
            catch (TimeoutException)
            {
                IsInProgress = IsOnAction = false;
            }
            catch (Exception exception)
            {
                IsInProgress = IsOnAction = false;
                _windowManager.ShowError("Ошибка", "Ошибка при выполнении команды: включение комплекта", exception);
            }
            finally
            {
                // Released on every path, including success; after a successful send, the
                // still-set progress flags are what keep On and Off from starting again.
                Interlocked.Exchange(ref _action, 0);
            }
        }

        public void Off()
        {
            if (!_isInit || IsInProgress || IsOffAction || IsOnAction || IsOff)
                return;

            Task.Factory.StartNew(OffAsync, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Mirrors OnAsync with SwitchOff, but has no separate NullReferenceException case, so that
        /// failure shows the error dialog.
        /// </summary>
        private async void OffAsync()
        {
            try
            {
                if (Interlocked.CompareExchange(ref _action, 1, 0) != 0)
                    return;

                IsInProgress = true;
                IsOffAction = true;

                await LogUserAction(ECommandEnum.Off);

                await _driver.Switch(SwitchCommand.SwitchOff, false);
            }
            catch (TimeoutException)
            {
                IsInProgress = IsOffAction = false;
            }
            catch (Exception exception)
            {
                IsInProgress = IsOffAction = false;
                _windowManager.ShowError("Ошибка", "Ошибка при выполнении команды: выключение комплекта", exception);
            }
            finally
            {
                Interlocked.Exchange(ref _action, 0);
            }
        }

        /// <summary>
        /// Every setter below returns early on an unchanged value, so notifications fire only on
        /// real changes even though the Set* methods assign every flag.
        /// </summary>
        public bool CanOn
        {
            get { return _canOn; }
            set
            {
                if (value == _canOn) return;
                
                _canOn = value;

                NotifyOfPropertyChange(() => CanOn);
            }
        }

        /// <summary>
        /// IsOn and IsOff are both false before the first valid status and while status is invalid.
        /// </summary>
        public bool IsOn
        {
            get { return _isOn; }
            set
            {
                if (value == _isOn) return;
                _isOn = value;

                NotifyOfPropertyChange(() => IsOn);
            }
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

        /// <summary>
        /// Raised by OnAsync, OffAsync and SetKitActivating; cleared by a failed command or by any
        /// other Set* method.
        /// </summary>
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

        public bool IsOnAction
        {
            get { return _isOnAction; }
            set
            {
                if (value == _isOnAction) return;
                
                _isOnAction = value;

                NotifyOfPropertyChange(() => IsOnAction);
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

        /// <summary>
        /// Ignores the user argument and queries the current permission from the auth service.
        /// </summary>
        protected void UpdateUser(UserInfo user)
        {
            IsEnabled = _authService.Accept("SwitchKitsPermission");
        }

        /// <summary>
        /// Writes the log line, then returns the trace task unawaited, so the caller's await covers
        /// the trace call.
        /// </summary>
        private Task LogUserAction(ECommandEnum action)
        {
            _logger.Info($"{_map.GetDeviceId(_driver?.DevicePath)}: User '{_authService.GetUserName()}' send command '{action}' to device");
            return _trace.TraceCommand(_authService.CurrentUser.UserName, _driver?.DevicePath, action);
        }

        /// <summary>
        /// On and Off release the _action gate. On1Action, On2Action and OffAction
        /// take it, so a transition begun elsewhere also blocks On and Off here. Any
        /// other state changes nothing.
        /// </summary>
        public void OnNext(ComplexStatus value)
        {
            if (!_isInit) return;
           
            // An invalid status disables and clears every control without reading State.
            if (!value.IsValid)
            {
                SetAllControlsToUnavailable();
                return;
            }

            // Example: an On1Action status shows IsOn with progress and both buttons disabled, and
            // sets the gate to 1 so OnAsync and OffAsync will not send. A later On status enables
            // both buttons, clears the progress flags and resets the gate to 0.
            switch (value.State.Value)           
            {
                case ComplexStateEnum.Off:                    
                    SetAllKitsNotActive();
                    Interlocked.Exchange(ref _action, 0);
                    break;
                case ComplexStateEnum.On:
                    SetKitActive();
                    Interlocked.Exchange(ref _action, 0);
                    break;
                case ComplexStateEnum.On1Action:                    
                    SetKitActivating();
                    Interlocked.Exchange(ref _action, 1);
                    break;
                case ComplexStateEnum.On2Action:                  
                    SetKitActivating();
                    Interlocked.Exchange(ref _action, 1);
                    break;
                // Shows the same settled off layout as Off; only the gate value of 1 marks this as
                // a transition.
                case ComplexStateEnum.OffAction:                                       
                    SetAllKitsNotActive();
                    Interlocked.Exchange(ref _action, 1);
                    break;
                default:                   
                    break;
            }
        }

        /// <summary>
        /// Under the Rx contract the status sequence ends after an error, so the controls keep
        /// their last values.
        /// </summary>
        public void OnError(Exception error)
        {            
        }

        /// <summary>
        /// Not attached by the constructor's subscription, which passes only OnNext and OnError.
        /// </summary>
        public void OnCompleted()
        {                       
        }

        private void SetAllControlsToUnavailable()
        {
            CanOn = false;
            CanOff = false;
            IsOn = false;
            IsOff = false;
            IsInProgress = false;
            IsOnAction = IsOffAction = false;
        }

        /// <summary>
        /// Shows the kit as on and busy, with both buttons disabled.
        /// </summary>
        private void SetKitActivating()
        {
            IsInProgress = true;
            CanOn = false;
            CanOff = false;
            IsOn = true;
            IsOff = false;
            IsOnAction = true;
            IsOffAction = false;
        }

        private void SetKitActive()
        {
            CanOn = true;
            CanOff = true;
            IsOn = true;
            IsOff = false;
            IsOnAction = IsOffAction = false;
            IsInProgress = false;
        }

        private void SetAllKitsNotActive()
        {
            CanOn = true;
            CanOff = true;
            IsOn = false;
            IsOff = true;
            IsOnAction = IsOffAction = false;
            IsInProgress = false;
        }

        public void Dispose()
        {
            _statusSubscribe?.Dispose();
        }
    }
}
