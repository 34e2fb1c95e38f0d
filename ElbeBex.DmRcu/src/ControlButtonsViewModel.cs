/*
 * Drives on1, on2 and off command buttons for either a whole group or a single object, and exposes
 * bindable enable, state and in-action flags for them. Each subclass subscribes to a state stream
 * and recomputes every flag in Update. The base class turns a button press into a background call
 * of the matching abstract Internal method and shows an error dialog if that call fails. Each
 * subclass owns its subscriptions and releases them in InternalDisposeOnce, which the base runs at
 * most once, either from Dispose or when the screen is closed.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using CommonKit;
using Net.Services.DmV4;
using ElbeBex.Core;
using ElbeBex.View;

namespace ElbeBex.DmRcu {
    public abstract class ControlButtonsViewModel : Screen, IDisposable {
        private bool _canOn1;
        private bool _isOn1;
        private bool _canOn2;
        private bool _isOn2;
        private bool _canOff;
        private bool _isOff;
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
        private readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Dispose guard that is 0 until the first Dispose call and 1 afterwards; it is an int so
        /// that Interlocked can flip it atomically.
        /// </summary>
        private int _isDisposed;
        private bool _isVisible;

        /// <summary>
        /// These are default captions until something assigns new ones through the setters.
        /// </summary>
        public ControlButtonsViewModel() {
            OnTitle = "ВКЛ.";
            On1Title = "ВКЛ 1";
            On2Title = "ВКЛ 2";
            OffTitle = "ВЫКЛ.";
        }

        public bool IsVisible {
            get { return _isVisible; }
            set {
                // Like every property setter in this class, it returns early on an equal value, so
                // bindings are notified only when the value really changes.
                if (value == _isVisible) return;
                _isVisible = value;
                NotifyOfPropertyChange(() => IsVisible);
            }
        }

        public override object GetView(object context = null) => null;

        public bool IsNoReservation {
            get { return _isNoReservation; }
            set {
                if (value == _isNoReservation) return;
                _isNoReservation = value;
                NotifyOfPropertyChange(() => IsNoReservation);
            }
        }
        public string OnTitle {
            get { return _onTitle; }
            set {
                if (value == _onTitle) return;
                _onTitle = value;
                NotifyOfPropertyChange(() => OnTitle);
            }
        }

        public string On1Title {
            get { return _on1Title; }
            set {
                if (value == _on1Title) return;
                _on1Title = value;
                NotifyOfPropertyChange(() => On1Title);
            }
        }

        public string On2Title {
            get { return _on2Title; }
            set {
                if (value == _on2Title) return;
                _on2Title = value;
                NotifyOfPropertyChange(() => On2Title);
            }
        }

        public string OffTitle {
            get { return _offTitle; }
            set {
                if (value == _offTitle) return;
                _offTitle = value;
                NotifyOfPropertyChange(() => OffTitle);
            }
        }
        
        public bool IsInProgress {
            get { return _isInProgress; }
            set {
                if (value == _isInProgress) return;
                _isInProgress = value;
                NotifyOfPropertyChange(() => IsInProgress);
            }
        }

        public bool CanOn1 {
            get { return _canOn1; }
            set {
                if (value == _canOn1) return;
                _canOn1 = value;
                NotifyOfPropertyChange(() => CanOn1);
            }
        }

        public bool IsOn1 {
            get { return _isOn1; }
            set {
                if (value == _isOn1) return;
                _isOn1 = value;
                NotifyOfPropertyChange(() => IsOn1);
            }
        }

        public bool IsOn1Action {
            get { return _isOn1Action; }
            set {
                if (value == _isOn1Action) return;
                _isOn1Action = value;
                NotifyOfPropertyChange(() => IsOn1Action);
            }
        }

        /// <summary>
        /// StartNew receives On1Async as an Action on a long-running thread. Because On1Async is
        /// async void, the returned task finishes at its first await and is discarded. The outcome
        /// of the command is handled only inside On1Async.
        /// </summary>
        public void On1() 
            => Task.Factory.StartNew(On1Async, TaskCreationOptions.LongRunning);

        /// <summary>
        /// IsInProgress and IsOn1Action are raised only after the command task completes without
        /// error. A failing command leaves both flags unchanged and shows an error dialog. A
        /// synchronous throw from InternalOn1 reaches the same catch, because the call sits inside
        /// the try.
        /// </summary>
        public async void On1Async() {
            try {
                await InternalOn1();
                IsInProgress = true;
                IsOn1Action = true;
            }
            catch (Exception ex) {
                IoC.Get<IWindowManager>().ShowError(RS.ControlPanelViewModel_On1_Caption, RS.ControlPanelViewModel_On1_Error, ex);
            }
        }

        /// <summary>
        /// Subclasses return the task of the actual control command; the press handlers await it
        /// and turn any exception into an error dialog.
        /// </summary>
        protected abstract Task InternalOff();

        protected abstract Task InternalOn1();

        protected abstract Task InternalOn2();

        public bool CanOn2 {
            get { return _canOn2; }
            set {
                if (value == _canOn2) return;
                _canOn2 = value;
                NotifyOfPropertyChange(() => CanOn2);
            }
        }

        public bool IsOn2 {
            get { return _isOn2; }
            set {
                if (value == _isOn2) return;
                _isOn2 = value;
                NotifyOfPropertyChange(() => IsOn2);
            }
        }

        public bool IsOn2Action {
            get { return _isOn2Action; }
            set {
                if (value == _isOn2Action) return;
                _isOn2Action = value;
                NotifyOfPropertyChange(() => IsOn2Action);
            }
        }

        /// <summary>
        /// Same fire-and-forget pattern as On1, using the On2 command.
        /// </summary>
        public void On2() => Task.Factory.StartNew(On2Async, TaskCreationOptions.LongRunning);
        
        public async void On2Async() {
            try {
                await InternalOn2();
                IsInProgress = true;
                IsOn2Action = true;
            }
            catch (Exception ex) {
                // Unlike the On1 and Off paths, this path writes the exception to the log before
                // it shows the dialog.
                _logger.Error(ex,"Err");
                IoC.Get<IWindowManager>().ShowError(RS.ControlPanelViewModel_On1_Caption, RS.ControlPanelViewModel_On2_Error, ex);
            }
        }

        public bool CanOff {
            get { return _canOff; }
            set {
                if (value == _canOff) return;
                _canOff = value;
                NotifyOfPropertyChange(() => CanOff);
            }
        }

        public bool IsOff {
            get { return _isOff; }
            set {
                if (value == _isOff) return;
                _isOff = value;
                NotifyOfPropertyChange(() => IsOff);
            }
        }
        
        public bool IsOffAction {
            get { return _isOffAction; }
            set {
                if (value == _isOffAction) return;
                _isOffAction = value;
                NotifyOfPropertyChange(() => IsOffAction);
            }
        }

        /// <summary>
        /// Same fire-and-forget pattern as On1, using the Off command; OffAsync raises IsOffAction
        /// only on success.
        /// </summary>
        public void Off() => Task.Factory.StartNew(OffAsync, TaskCreationOptions.LongRunning);

        private async void OffAsync() {
            try {
                await InternalOff();
                IsInProgress = true;
                IsOffAction = true;
            }
            catch (Exception ex) {
                IoC.Get<IWindowManager>().ShowError(RS.ControlPanelViewModel_On1_Caption, RS.ControlPanelViewModel_Off_Error, ex);
            }
        }

        /// <summary>
        /// Subscriptions are released only when the screen is closed; a screen that is merely
        /// deactivated keeps receiving state updates.
        /// </summary>
        protected override void OnDeactivate(bool close) {
            base.OnDeactivate(close);
            if (close) {
                Dispose();
            }
        }

        public void Dispose() {
            // CompareExchange stores 1 only if the field is still 0 and returns the previous
            // value. The first caller sees 0 and proceeds; any later or concurrent caller sees 1
            // and returns, so InternalDisposeOnce runs at most once.
            if (Interlocked.CompareExchange(ref _isDisposed, 1, 0) == 1) {
                return;
            }
            InternalDisposeOnce();
        }
        protected abstract void InternalDisposeOnce();
    }

    public class GroupControlButtonsViewModel : ControlButtonsViewModel {
        private readonly IDmV4 _dm;
        private readonly IDm734Group _group;
        private readonly IAuthService _auth;
        private readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
        private readonly IDisposable _subscribe;
        private readonly IDisposable _authSubscribe;

        /// <summary>
        /// Visibility is recomputed whenever the signed-in user changes, and every button flag is
        /// recomputed whenever the group state stream emits. Both subscription handles are kept so
        /// that InternalDisposeOnce can release them.
        /// </summary>
        public GroupControlButtonsViewModel(IDmV4 dm, IDm734Group group, IAuthService auth) {
            _dm = dm;
            _group = group;
            _auth = auth;
            _authSubscribe = auth.OnUserChanged.Subscribe(_ => {
                IsVisible = _auth.Accept("SwitchKitsPermission");
            });
            _subscribe = _group.State.Subscribe(Update);
        }

        /// <summary>
        /// Enablement comes straight from the group arguments. The action and state flags are
        /// aggregated from the current state values of the group's items.
        /// </summary>
        public void Update(GroupArgs args) {
            IsVisible = _auth.Accept("SwitchKitsPermission");

            // Both on-buttons share the group's single on-key flag.
            CanOn1 = args.On_key_enabled;
            CanOn2 = args.On_key_enabled;
            CanOff = args.Off_key_enabled;

            // The in-action flags use Any: with item states [On1Action, Off], IsOn1Action becomes
            // true while IsOn2Action and IsOffAction stay false.
            IsOn1Action = _group.Items
                .Select(a => a.State.Value)
                .IgnoreNulls()
                .Any(a => a.State == EComplexStateEnum.On1Action);
            IsOn2Action = _group.Items
                .Select(a => a.State.Value)
                .IgnoreNulls()
                .Any(a => a.State == EComplexStateEnum.On2Action);
            IsOffAction = _group.Items
                .Select(a => a.State.Value)
                .IgnoreNulls()
                .Any(a => a.State == EComplexStateEnum.OffAction);
            
            // The state flags use All, so one item that is not on makes IsOn1 false. When the
            // sequence is empty, All yields true, and IsOn1, IsOn2 and IsOff are then all true at
            // once.
            IsOn1 = _group.Items
                .Select(a => a.State.Value)
                .IgnoreNulls()
                .All(a => a.Kit1_state == EKitStateEnum.On);
            IsOn2 = _group.Items
                .Select(a => a.State.Value)
                .IgnoreNulls()
                .All(a => a.Kit2_state == EKitStateEnum.On);
            IsOff = _group.Items
                .Select(a => a.State.Value)
                .IgnoreNulls()
                .All(a => a.State == EComplexStateEnum.Off);
        }

        /// <summary>
        /// The attempt, the user and the group are logged before the command is sent, so the log
        /// entry exists even when Control fails. The returned task is what OffAsync awaits.
        /// </summary>
        protected override Task InternalOff() {
            _logger.Info($"Try to send command {EObjectCommandEnum.Off:G} from user " +
                $"'{AuthServiceHelper.GetUserName(_auth)}' for group " +
                $"'{_group.DisplayName}[{_group.Id}]' ");
            return _group.Control(EObjectCommandEnum.Off);
        }

        protected override Task InternalOn1() {
            _logger.Info($"Try to send command {EObjectCommandEnum.On1:G} from user " +
                $"'{AuthServiceHelper.GetUserName(_auth)}' for group " +
                $"'{_group.DisplayName}[{_group.Id}]' ");
            return _group.Control(EObjectCommandEnum.On1);
        }

        protected override Task InternalOn2() {
            _logger.Info($"Try to send command {EObjectCommandEnum.On2:G} from user " +
                $"'{AuthServiceHelper.GetUserName(_auth)}' for group " +
                $"'{_group.DisplayName}[{_group.Id}]' ");
            return _group.Control(EObjectCommandEnum.On2);
        }

        /// <summary>
        /// Releases both subscriptions so that neither the state stream nor the auth service calls
        /// back into this model after disposal.
        /// </summary>
        protected override void InternalDisposeOnce() {
            _subscribe?.Dispose();
            _authSubscribe?.Dispose();
        }
    }

    public class BeaconControlButtonsViewModel : ControlButtonsViewModel {
        private readonly IDm734Object _obj;
        private readonly IAuthService _auth;
        private readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
        private readonly IDisposable _subscribe;

        /// <summary>
        /// Update runs once with the current value right after subscribing, so the flags reflect
        /// the object's state before the stream next emits.
        /// </summary>
        public BeaconControlButtonsViewModel(IDm734Object obj, IAuthService auth) {
            _obj = obj;
            _auth = auth;
            _subscribe = _obj.State.Subscribe(Update);
            Update(_obj.State.Value);
        }

        public override object GetView(object context = null) => null;

        private void Update(ObjectArgs args)
        {
            // A null state value leaves every flag and the visibility at their previous values.
            if (args == null) return;
            IsVisible = _auth.Accept("SwitchKitsPermission");

            // All three buttons are disabled while any action is running. With State On1Action,
            // CanOn1, CanOn2 and CanOff become false and IsOn1Action becomes true.
            CanOn1 = CanOn2 = CanOff = !(args.State == EComplexStateEnum.OffAction ||
                                         args.State == EComplexStateEnum.On1Action ||
                                         args.State == EComplexStateEnum.On2Action);
            IsOn1Action = args.State == EComplexStateEnum.On1Action;
            IsOn2Action = args.State == EComplexStateEnum.On2Action;
            IsOffAction = args.State == EComplexStateEnum.OffAction;
            // IsOn1 requires both the complex state On1 and kit 1 reporting On; for example, State
            // On1 with Kit1_state not On yields false.
            IsOn1 = args.State == EComplexStateEnum.On1 && args.Kit1_state == EKitStateEnum.On;
            IsOn2 = args.State == EComplexStateEnum.On1 && args.Kit2_state == EKitStateEnum.On;
            IsOff = args.State == EComplexStateEnum.Off;
        }

        /// <summary>
        /// The log line also dereferences the parent group, so Parent must be set for the command
        /// to be sent.
        /// </summary>
        protected override Task InternalOff() {
            _logger.Info($"Try to send command {EObjectCommandEnum.Off:G} from user " +
                $"'{AuthServiceHelper.GetUserName(_auth)}' for object " +
                $"'{_obj.DisplayName}[{_obj.Id}]' of group " +
                $"'{_obj.Parent.DisplayName}[{_obj.Parent.Id}]' ");
            return _obj.Control(EObjectCommandEnum.Off);
        }

        protected override Task InternalOn1() {
            _logger.Info($"Try to send command {EObjectCommandEnum.On1:G} from user " +
                $"'{AuthServiceHelper.GetUserName(_auth)}' for object " +
                $"'{_obj.DisplayName}[{_obj.Id}]' of group " +
                $"'{_obj.Parent.DisplayName}[{_obj.Parent.Id}]' ");
            return _obj.Control(EObjectCommandEnum.On1);
        }

        protected override Task InternalOn2() {
            _logger.Info($"Try to send command {EObjectCommandEnum.On2:G} from user " +
                $"'{AuthServiceHelper.GetUserName(_auth)}' for object " +
                $"'{_obj.DisplayName}[{_obj.Id}]' of group " +
                $"'{_obj.Parent.DisplayName}[{_obj.Parent.Id}]' ");
            return _obj.Control(EObjectCommandEnum.On2);
        }

        protected override void InternalDisposeOnce() {
            _subscribe?.Dispose();
        }
    }
}
