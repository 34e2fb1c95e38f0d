/*
 * Drives a switch panel for one device item with two kits, letting the user turn kit 1 on, turn
 * kit 2 on, or turn everything off. On1, On2 and Off send commands through the item's Control
 * method. Button states come back through the two OnNext observers. Group status decides which
 * commands are allowed, or locks them all with a message. Object state decides which kit shows as
 * on, switching or off. IsEnabled follows the current user's permission and is recomputed whenever
 * the auth service reports a user change.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Caliburn.Micro;
using NLog;
using Net.Services.DmV4;
using ElbeBex.Core;
using ElbeBex.View;

namespace ElbeBex.DmRcu
{
    /// <summary>
    /// As a Caliburn.Micro Screen, CanOn1, CanOn2 and CanOff follow its Can-prefix guard naming for
    /// On1, On2 and Off, so the bound buttons enable from them. Every property setter here returns
    /// early on an unchanged value, so no redundant PropertyChanged event is raised.
    /// </summary>
    public class ControlPanelViewModel:Screen,
        IObserver<GroupArgs>,
        IObserver<ObjectArgs>,
        IDisposable
    {
        private readonly IWindowManager _windowManager;
        private readonly IAuthService _authService;
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private bool _canOn1;
        private bool _isOn1;
        private bool _canOn2;
        private bool _isOn2;
        private bool _canOff;
        private bool _isOff;
        /// <summary>
        /// Set to true in the constructor; On1, On2 and Off return without doing anything while it
        /// is false.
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
        private bool _isNoReservation;
        private string _onTitle;
        /// <summary>
        /// The device item this panel controls: it receives every Control command and supplies
        /// DisplayName and Id for the log line.
        /// </summary>
        private readonly IDm734ItemBase _dmItem;
        private bool _isLockedControlMessage;
        private string _lockedControlMessage;

        public ControlPanelViewModel(IWindowManager windowManager, IAuthService authService, IDm734ItemBase dmItem)
        {
            // All three dependencies are required; a null argument fails construction before any
            // field is assigned or any subscription is made.
            if (windowManager == null)
            {
                throw new ArgumentNullException("windowManager");
            }
            if (authService == null)
            {
                throw new ArgumentNullException("authService");
            }
            if (dmItem == null)
            {
                throw new ArgumentNullException("dmItem");
            }
            _windowManager = windowManager;
            _authService = authService;
            _dmItem = dmItem;
            _isInit = true;
            // The lock message starts hidden and empty; only a locked group status in
            // OnNext(GroupArgs) turns it on.
            IsNoReservation = false;
            OnTitle = DmsRS.ControlPanelViewModel_ControlPanelViewModel_On;
            On1Title = DmsRS.ControlPanelViewModel_ControlPanelViewModel_On1;
            On2Title = DmsRS.ControlPanelViewModel_ControlPanelViewModel_On2;
            OffTitle = DmsRS.ControlPanelViewModel_ControlPanelViewModel_Off;
            IsLockedControlMessage = false;
            LockedControlMessage = null;
            // Subscribing first and then calling UpdateUser directly sets IsEnabled now and again
            // on every later user change.
            _authService.OnUserChanged.Subscribe(UpdateUser);
            UpdateUser(_authService.CurrentUser);
        }

        public string LockedControlMessage
        {
            get { return _lockedControlMessage; }
            set
            {
                if (value == _lockedControlMessage) return;
                _lockedControlMessage = value;
                NotifyOfPropertyChange(()=>LockedControlMessage);
            }
        }

        public bool IsLockedControlMessage
        {
            get { return _isLockedControlMessage; }
            set
            {
                if (value == _isLockedControlMessage) return;
                _isLockedControlMessage = value;
                NotifyOfPropertyChange(()=>IsLockedControlMessage);
            }
        }

        /// <summary>
        /// The passed user is not used; the auth service is asked whether the current user holds
        /// SwitchKitsPermission, and the answer enables or disables the whole panel.
        /// </summary>
        private void UpdateUser(UserInfo user)
        {
            IsEnabled = _authService.Accept("SwitchKitsPermission");
        }

        public bool IsNoReservation
        {
            get { return _isNoReservation; }
            set
            {
                if (value == _isNoReservation) return;
                _isNoReservation = value;
                NotifyOfPropertyChange(()=>IsNoReservation);
            }
        }

        public string OnTitle
        {
            get { return _onTitle; }
            set
            {
                if (value == _onTitle) return;
                _onTitle = value;
                NotifyOfPropertyChange(()=>OnTitle);
            }
        }

        public string On1Title
        {
            get { return _on1Title; }
            set
            {
                if (value == _on1Title) return;
                _on1Title = value;
                NotifyOfPropertyChange(()=>On1Title);
            }
        }

        public string On2Title
        {
            get { return _on2Title; }
            set
            {
                if (value == _on2Title) return;
                _on2Title = value;
                NotifyOfPropertyChange(()=>On2Title);
            }
        }

        public string OffTitle
        {
            get { return _offTitle; }
            set
            {
                if (value == _offTitle) return;
                _offTitle = value;
                NotifyOfPropertyChange(()=>OffTitle);
            }
        }

        public bool IsInProgress
        {
            get { return _isInProgress; }
            set
            {
                if (value == _isInProgress) return;
                _isInProgress = value;
                NotifyOfPropertyChange(()=>IsInProgress);
            }
        }

        /// <summary>
        /// Each Set helper writes every Can, Is and Action flag plus IsInProgress, so the panel
        /// moves between whole states and no flag from an earlier state lingers. In this one all
        /// commands are disabled and no kit is marked.
        /// </summary>
        private void SetAllControlsToUnavailable()
        {
            CanOn1 = false;
            CanOn2 = false;
            CanOff = false;
            IsOn1 = false;
            IsOn2 = false;
            IsOff = false;
            IsInProgress = false;
            IsOn1Action = IsOn2Action = IsOffAction = false;
        }

        /// <summary>
        /// Used when the group allows both keys: all three commands are enabled, and the kit
        /// markers and progress are cleared until the next ObjectArgs update sets them again.
        /// </summary>
        private void SetAllControlsToAvailable()
        {
            CanOn1 = true;
            CanOn2 = true;
            CanOff = true;
            IsOn1 = false;
            IsOn2 = false;
            IsOff = false;
            IsInProgress = false;
            IsOn1Action = IsOn2Action = IsOffAction = false;
        }

        /// <summary>
        /// Used when only the On key is allowed: both on-commands are enabled and Off is disabled.
        /// </summary>
        private void SetOnControlsToAvailable()
        {
            CanOn1 = true;
            CanOn2 = true;
            CanOff = false;
            IsOn1 = false;
            IsOn2 = false;
            IsOff = false;
            IsInProgress = false;
            IsOn1Action = IsOn2Action = IsOffAction = false;
        }

        /// <summary>
        /// Used when only the Off key is allowed: Off is enabled and both on-commands are disabled.
        /// </summary>
        private void SetOffControlToAvailable()
        {
            CanOn1 = false;
            CanOn2 = false;
            CanOff = true;
            IsOn1 = false;
            IsOn2 = false;
            IsOff = false;
            IsInProgress = false;
            IsOn1Action = IsOn2Action = IsOffAction = false;
        }

        /// <summary>
        /// Kit 1 is switching on: every command is disabled while IsInProgress is true, and IsOn1
        /// with IsOn1Action marks which kit is pending.
        /// </summary>
        private void SetKit1Activating()
        {
            IsInProgress = true;
            CanOn1 = false;
            CanOn2 = false;
            CanOff = false;
            IsOn1 = true;
            IsOn2 = false;
            IsOff = false;

            IsOn1Action = true;
            IsOn2Action = IsOffAction = false;
        }

        /// <summary>
        /// Same as kit 1 activating, with IsOn2 and IsOn2Action marking kit 2 as the pending kit.
        /// </summary>
        private void SetKit2Activating()
        {
            IsInProgress = true;
            CanOn1 = false;
            CanOn2 = false;
            CanOff = false;
            IsOn1 = false;
            IsOn2=true;
            IsOff = false;
            IsOn2Action = true;
            IsOn1Action = IsOffAction = false;
        }

        /// <summary>
        /// Turning off: all commands are disabled and IsOff with IsOffAction marks the pending
        /// shutdown.
        /// </summary>
        private void SetOffActivating()
        {
            CanOn1 = false;
            CanOn2 = false;
            CanOff = false;
            IsOn1 = false;
            IsOn2 = false;
            IsOff = true;
            IsOffAction = true;
            IsOn1Action = IsOn2Action = false;
            IsInProgress = true;
        }

        /// <summary>
        /// Kit 1 is on, and all three commands are enabled so the user can switch to kit 2 or turn
        /// off. These Can flags replace whatever the last group update chose.
        /// </summary>
        private void SetKit1Active()
        {
            CanOn1 = true;
            CanOn2 = true;
            CanOff = true;
            IsOn1 = true;
            IsOn2 = false;
            IsOff = false;
            IsOn1Action = IsOn2Action = IsOffAction = false;
            IsInProgress = false;
        }

        private void SetKit2Active()
        {
            CanOn1 = true;
            CanOn2 = true;
            CanOff = true;
            IsOn1 = false;
            IsOn2 = true;
            IsOff = false;
            IsOn1Action = IsOn2Action = IsOffAction = false;
            IsInProgress = false;
        }
        
        /// <summary>
        /// The complex is off: IsOff is the only marker set, and all three commands are enabled.
        /// </summary>
        private void SetAllKitsNotActive()
        {
            CanOn1 = true;
            CanOn2 = true;
            CanOff = true;
            IsOn1 = false;
            IsOn2 = false;
            IsOff = true;
            IsOn1Action = IsOn2Action = IsOffAction = false;
            IsInProgress = false;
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

        public bool IsOn1Action
        {
            get { return _isOn1Action; }
            set
            {
                if (value == _isOn1Action) return;
                _isOn1Action = value;
                NotifyOfPropertyChange(()=>IsOn1Action);
            }
        }

        /// <summary>
        /// Logs the command, then awaits the device call. The progress flags are set only after
        /// Control completes without throwing. Any exception, including one from logging, is shown
        /// in an error dialog instead of escaping this async void method. Later ObjectArgs updates
        /// overwrite these flags with the device's reported state.
        /// </summary>
        public async void On1()
        {
            if (!_isInit) return;
            try
            {
                LogUserAction(EObjectCommandEnum.EobjOn1);
                await _dmItem.Control(EObjectCommandEnum.EobjOn1);
                IsInProgress = true;
                IsOn1Action = true;
            }
            catch (Exception ex)
            {
                _windowManager.ShowError("Ошибка", "Ошибка при выполнении команды: включение первого комплекта", ex);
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

        public bool IsOn2Action
        {
            get { return _isOn2Action; }
            set
            {
                if (value == _isOn2Action) return;
                _isOn2Action = value;
                NotifyOfPropertyChange(()=>IsOn2Action);
            }
        }

        /// <summary>
        /// Same flow as On1, sending EobjOn2 and marking IsOn2Action once the call returns.
        /// </summary>
        public async void On2()
        {
            if (!_isInit) return;
            try
            {
                LogUserAction(EObjectCommandEnum.EobjOn2);
                await _dmItem.Control(EObjectCommandEnum.EobjOn2);
                IsInProgress = true;
                IsOn2Action = true;
            }
            catch (Exception ex)
            {
                _windowManager.ShowError("Ошибка", "Ошибка при выполнении команды: включение второго комплекта", ex);
            }
        }

        /// <summary>
        /// Writes one Info entry with the device display name, its Id, the user name from the auth
        /// service and the command enum value.
        /// </summary>
        private void LogUserAction(EObjectCommandEnum action)
        {
            _logger.Info("{0} ({1}): User '{2}' send command '{3}' to device", _dmItem.DisplayName, _dmItem.Id,
                _authService.GetUserName(), action);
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

        public bool IsOffAction
        {
            get { return _isOffAction; }
            set
            {
                if (value == _isOffAction) return;
                _isOffAction = value;
                NotifyOfPropertyChange(()=>IsOffAction);
            }
        }

        /// <summary>
        /// Same flow as On1, sending EobjOff and marking IsOffAction once the call returns.
        /// </summary>
        public async void Off()
        {
            if (!_isInit) return;
            try
            {
                LogUserAction(EObjectCommandEnum.EobjOff);
                await _dmItem.Control(EObjectCommandEnum.EobjOff);
                IsInProgress = true;
                IsOffAction = true;
            }
            catch (Exception ex)
            {
                _windowManager.ShowError("Ошибка", "Ошибка при выполнении команды: выключение", ex);
            }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (value == _isEnabled) return;
                _isEnabled = value;
                NotifyOfPropertyChange(()=>IsEnabled);
            }
        }

        /// <summary>
        /// Applies a group control status. EC_OK clears any lock text and picks the command set
        /// from the two key flags. Each locked status shows a message and disables everything.
        /// Trace: On_key_enabled true and Off_key_enabled false reach SetOnControlsToAvailable,
        /// giving CanOn1 = CanOn2 = true and CanOff = false. Any status not listed throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void OnNext(GroupArgs value)
        {
            switch (value.Control_status)
            {
                case EGroupControlStatusEnum.EC_OK:
                    IsLockedControlMessage = false;
                    LockedControlMessage = null;
                    // The On key covers both On1 and On2. When neither key is enabled all
                    // buttons are disabled.
                    if (value.On_key_enabled && value.Off_key_enabled)
                    {
                        SetAllControlsToAvailable();
                        return;
                    }
                    if (value.On_key_enabled)
                    {
                        SetOnControlsToAvailable();
                        return;
                    }
                    if (value.Off_key_enabled)
                    {
                        SetOffControlToAvailable();
                        return;
                    }
                    SetAllControlsToUnavailable();
                    break;
                case EGroupControlStatusEnum.EC_LockedByPolicy:
                    IsLockedControlMessage = true;
                    LockedControlMessage = "Заблокировано стратегией групповой политики";
                    SetAllControlsToUnavailable();
                    break;
                case EGroupControlStatusEnum.EC_LockedByTimer:
                    IsLockedControlMessage = true;
                    // The timeout message embeds value.Timer through String.Format's default
                    // formatting of that value.
                    LockedControlMessage = String.Format("Заблокировано по таймауту: {0}", value.Timer);
                    SetAllControlsToUnavailable();
                    break;
                case EGroupControlStatusEnum.EC_LockedByManyActivities:
                    IsLockedControlMessage = true;
                    LockedControlMessage = "Locked by many activities";
                    SetAllControlsToUnavailable();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Maps the reported complex state to a panel state: off, one kit on, a kit switching, or
        /// turning off. Any other state throws ArgumentOutOfRangeException.
        /// </summary>
        public void OnNext(ObjectArgs value)
        {
            switch (value.State)
            {
                case EComplexStateEnum.CT_OFF:
                    SetAllKitsNotActive();
                    break;
                case EComplexStateEnum.CT_ON:
                    // In CT_ON any Kit1_state other than EKS_On is shown as kit 2 being on;
                    // Kit2_state is never read.
                    if (value.Kit1_state == EKitStateEnum.EKS_On)
                    {
                        SetKit1Active();
                    }
                    else
                    {
                        SetKit2Active();
                    }
                    break;
                case EComplexStateEnum.CT_SWITCHING_1:
                    SetKit1Activating();
                    break;
                case EComplexStateEnum.CT_SWITCHING_2:
                    SetKit2Activating();
                    break;
                case EComplexStateEnum.CT_TURNING_OFF:
                    SetOffActivating();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Errors and completion from an observed source leave the panel's current state unchanged.
        /// </summary>
        public void OnError(Exception error)
        {
        }

        public void OnCompleted()
        {
        }

        public void Dispose()
        {
        }
    }
}
