/*
 * A view model that shows the health of one beacon device as groups of status labels. Init builds
 * the labels, activates each one as a child of this conductor and puts it into one of the display
 * lists. It then subscribes UpdateStatus, Update and a BeaconProblems object to the item's status
 * and state streams, and applies the current values once. All subscriptions share a token linked
 * to the caller's token and to an internal source, so closing or disposing the view model ends
 * them. Update passes raw state to every child that accepts it, or marks every child unknown when
 * the device is missing or of the wrong type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using CommonKit;
using Net.Services.DmV4;
using ElbeBex.Core;
using ElbeBex.View;
using EDm73xLinkStateEnum = Net.Services.DmV4.ELinkStateEnum;


namespace ElbeBex.DmRcu
{
    /// <summary>
    /// The summary labels are exposed both as properties and through the lists below. The
    /// environment and supply labels are reachable only through their lists and through Items.
    /// </summary>
    public class DmBeaconViewModel:ConductorAllActiveWithEvents<StatusLabelViewModel>, IDisposable, ITransferable
    {
        /// <summary>
        /// Internal cancellation source, cancelled in Dispose. Init links it with the caller's
        /// token, so either one stops the subscriptions.
        /// </summary>
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        private bool _isConnected;
        /// <summary>
        /// An int rather than a bool so that Interlocked.CompareExchange can switch it from 0 to 1
        /// atomically. A value of 1 means the object is already disposed.
        /// </summary>
        private int _isDisposed;
        private ControlButtonsViewModel _control;
        private StatusLabelViewModel _integralRating;
        private StatusLabelViewModel _state;
        private StatusLabelViewModel _rating;
        private StatusLabelViewModel _mode;
        private StatusLabelViewModel _connection;
        private StatusLabelViewModel<ObjectArgs> _kit1Rank;
        private StatusLabelViewModel<ObjectArgs> _kit2Rank;
        private StatusLabelViewModel<ObjectArgs> _kit1State;
        private StatusLabelViewModel<ObjectArgs> _kit2State;
        private bool _isEnvironment;
        /// <summary>
        /// Created in Init. It observes the status, state and navigation complex streams alongside
        /// this view model.
        /// </summary>
        private BeaconProblems _problems;

        /// <summary>
        /// Filled by Init in this order: integral rating, beacon rating, state, mode, link.
        /// </summary>
        public IObservableCollection<StatusLabelViewModel> ShortList { get; }= new BindableCollection<StatusLabelViewModel>();

        public IObservableCollection<StatusLabelViewModel> Kit1List { get; } = new BindableCollection<StatusLabelViewModel>();

        public IObservableCollection<StatusLabelViewModel> Kit2List { get; } =new BindableCollection<StatusLabelViewModel>();

        public IObservableCollection<StatusLabelViewModel> EnvironmentList { get; } = new BindableCollection<StatusLabelViewModel>();

        public IObservableCollection<StatusLabelViewModel> Supply1List { get; } = new BindableCollection<StatusLabelViewModel>();

        public IObservableCollection<StatusLabelViewModel> Supply2List { get; } = new BindableCollection<StatusLabelViewModel>();

        public bool CanGoToMe { get; } = true;

        /// <summary>
        /// Must run before any label property or list is used, because they stay null or empty
        /// until this method fills them. The labels are created and activated before any
        /// subscription exists, so the first pushed values always find them.
        /// </summary>
        public async Task Init(IDm734Object item, IDmV4 dmService, CancellationToken cancel, IAuthService auth)
        {
            DisplayName = item.DisplayName;
            Name = item.Name;
            _problems =new BeaconProblems(item){Parent = this};


            // A plain label with no projection functions. Its text and status come from
            // UpdateStatus, not from the state data.
            ActivateItem(IntegralRating =  new StatusLabelViewModel { DisplayName = $"Интегральная оценка" });
            ShortList.Add(IntegralRating);
            // Each generic label takes three functions of ObjectArgs: its caption, its displayed
            // text and its status rating. Here the device rank supplies both the text and the
            // rating.
            ActivateItem(Rating = new StatusLabelViewModel<ObjectArgs>(_ => "Оценка маяка", a => Dm734V4.GetDisplayName(a.Device_rank), a => Dm734V4.ToDmRating(a.Device_rank)));
            ShortList.Add(Rating);
            // The status is Good only when the complex state is None. Any other state gives Error,
            // so an empty state counts as healthy.
            ActivateItem(State = new StatusLabelViewModel<ObjectArgs>(_ => "Состояние", a => Dm734V4.GetDisplayName(a.State), a =>a.State== EComplexStateEnum.None ? Net.Services.DmV4.Dm734Status.Good :Net.Services.DmV4.Dm734Status.Error));
            ShortList.Add(State);
            ActivateItem(Mode = new StatusLabelViewModel<ObjectArgs>(_ => "Режим", a => Dm734V4.GetDisplayName(a.Mode), a => Dm734V4.ToDmRating(a.Mode)));
            ShortList.Add(Mode);
            ActivateItem(Connection = new StatusLabelViewModel<ObjectArgs>(_ => "Связь", a => Dm734V4.GetDisplayName(a.Link), a => Dm734V4.ToDmRating(a.Link)));
            ShortList.Add(Connection);
            ActivateItem(Kit1Rank = new StatusLabelViewModel<ObjectArgs>(_ => "Оценка", a => Dm734V4.GetDisplayName(a.Kit1_rank), a => Dm734V4.ToDmRating(a.Kit1_rank)));
            Kit1List.Add(Kit1Rank);
            // Same rule as the beacon state: a kit state of None gives Good, and any other value
            // gives Error.
            ActivateItem(Kit1State = new StatusLabelViewModel<ObjectArgs>(_ => "Состояние", a => Dm734V4.GetDisplayName(a.Kit1_state), a =>a.Kit1_state== EKitStateEnum.None? Net.Services.DmV4.Dm734Status.Good :Net.Services.DmV4.Dm734Status.Error));
            Kit1List.Add(Kit1State);
            ActivateItem(Kit2Rank = new StatusLabelViewModel<ObjectArgs>(_ => "Оценка", a => Dm734V4.GetDisplayName(a.Kit2_rank), a => Dm734V4.ToDmRating(a.Kit2_rank)));
            Kit2List.Add(Kit2Rank);
            ActivateItem(Kit2State = new StatusLabelViewModel<ObjectArgs>(_ => "Состояние", a => Dm734V4.GetDisplayName(a.Kit2_state), a =>a.Kit2_state== EKitStateEnum.None? Net.Services.DmV4.Dm734Status.Good :Net.Services.DmV4.Dm734Status.Error));
            Kit2List.Add(Kit2State);

            #region Environment
            var envSensor = new StatusLabelViewModel<ObjectArgs>( _ => "Датчик пожарный", a => Dm734V4.GetDisplayName(a.Env_smoke_sensor), a => Dm734V4.ToDmRating(a.Env_smoke_sensor) );
            ActivateItem(envSensor);
            EnvironmentList.Add(envSensor);

            var envMoveSensor = new StatusLabelViewModel<ObjectArgs>( _ => "Датчик движения", a => Dm734V4.GetDisplayName(a.Env_movement_sensor), a => Dm734V4.ToDmRating(a.Env_movement_sensor) );
            ActivateItem(envMoveSensor);
            EnvironmentList.Add(envMoveSensor);

            var envAc1 = new StatusLabelViewModel<ObjectArgs>( _ => "Основная сеть", a => Dm734V4.GetDisplayName(a.Env_AC1), a => Dm734V4.ToDmRating(a.Env_AC1) );
            ActivateItem(envAc1);
            EnvironmentList.Add(envAc1);

            var envAc2 = new StatusLabelViewModel<ObjectArgs>(_ => "Доп. сеть", a => Dm734V4.GetDisplayName(a.Env_AC2), a => Dm734V4.ToDmRating(a.Env_AC2));
            ActivateItem(envAc2);
            EnvironmentList.Add(envAc2);

            var envLight = new StatusLabelViewModel<ObjectArgs>(_ => "Светоограждение", a => Dm734V4.GetDisplayName(a.Env_light), a => Dm734V4.ToDmRating(a.Env_light));
            ActivateItem(envLight);
            EnvironmentList.Add(envLight);

            // The text is the raw temperature value with a unit suffix, while the status comes
            // from a separate sensor field. For example, a value of 21 shows "21 °C" whatever the
            // sensor rating is.
            var envTemp = new StatusLabelViewModel<ObjectArgs>(_ => "Температура", a =>  a.Env_temp_value+ " °C" , a => Dm734V4.ToDmRating(a.Env_temp_sensor) );
            ActivateItem(envTemp);
            EnvironmentList.Add(envTemp);
            #endregion

            #region Supply
            // Supply labels alternate between the kit 1 and kit 2 lists. Each list ends up in this
            // order: input network, UPS output, battery, kit power.
            var suplAc1 = new StatusLabelViewModel<ObjectArgs>( _ => "Входная сеть", a => Dm734V4.GetDisplayName(a.Sup1_ac_fail), a => Dm734V4.ToDmRating(a.Sup1_ac_fail) );
            ActivateItem(suplAc1);
            Supply1List.Add(suplAc1);

            var supl2Ac1 = new StatusLabelViewModel<ObjectArgs>( _ => "Входная сеть", a =>Dm734V4.GetDisplayName(a.Sup2_ac_fail), a => Dm734V4.ToDmRating(a.Sup2_ac_fail) );
            ActivateItem(supl2Ac1);
            Supply2List.Add(supl2Ac1);

            var sup1print = new StatusLabelViewModel<ObjectArgs>(_ => "Вых. ИБП", a => Dm734V4.GetDisplayName(a.Sup1_24v_fail), a => Dm734V4.ToDmRating(a.Sup1_24v_fail));
            ActivateItem(sup1print);
            Supply1List.Add(sup1print);

            var sup2print = new StatusLabelViewModel<ObjectArgs>(_ => "Вых. ИБП", a => Dm734V4.GetDisplayName(a.Sup2_24v_fail), a => Dm734V4.ToDmRating(a.Sup2_24v_fail));
            ActivateItem(sup2print);
            Supply2List.Add(sup2print);

            var sup1bat = new StatusLabelViewModel<ObjectArgs>(_ => "АБ", a => Dm734V4.GetDisplayName(a.Sup1_battery_low), a => Dm734V4.ToDmRating(a.Sup1_battery_low));
            ActivateItem(sup1bat);
            Supply1List.Add(sup1bat);

            var sup2bat = new StatusLabelViewModel<ObjectArgs>(_ => "АБ", a => Dm734V4.GetDisplayName(a.Sup2_battery_low), a => Dm734V4.ToDmRating(a.Sup2_battery_low));
            ActivateItem(sup2bat);
            Supply2List.Add(sup2bat);

            var sup1DC = new StatusLabelViewModel<ObjectArgs>(_ => "Питание компл.", a => Dm734V4.GetDisplayName(a.Sup1_dc_low), a => Dm734V4.ToDmRating(a.Sup1_dc_low));
            ActivateItem(sup1DC);
            Supply1List.Add(sup1DC);

            var sup2DC = new StatusLabelViewModel<ObjectArgs>(_ => "Питание компл.", a => Dm734V4.GetDisplayName(a.Sup2_dc_low), a => Dm734V4.ToDmRating(a.Sup2_dc_low));
            ActivateItem(sup2DC);
            Supply2List.Add(sup2DC);
            #endregion

            Control = new BeaconControlButtonsViewModel(item, auth);

            // The linked token is cancelled as soon as either Dispose cancels _cancel or the
            // caller cancels its own token.
            var cancel2 = CancellationTokenSource.CreateLinkedTokenSource(_cancel.Token, cancel).Token;
            // The subscriptions deliver later changes. The explicit calls below apply the current
            // Value straight away, so the labels show the present state without waiting for a
            // change.
            item.Status.Subscribe(UpdateStatus, cancel2);
            item.State.Subscribe(Update, cancel2);


            // _problems receives the same streams and the same initial values as the labels. It
            // therefore tracks the same data independently of them.
            item.Status.Subscribe(_problems, cancel2);
            item.State.Subscribe(_problems, cancel2);
            UpdateStatus(item.Status.Value);
            Update(item.State.Value);
            _problems.OnNext(item.Status.Value);
            _problems.OnNext(item.State.Value);

            // The navigation complex view model is built only when the item has a complex
            // configuration. Otherwise NavigationComplex stays null, and anything bound to it must
            // allow for that.
            if (item.ComplexConfig != null)
            {
                NavigationComplex = new DmNavComplexViewModel(item.ComplexConfig);
                item.NavigationComplexState.Subscribe(NavigationComplex.Update, cancel2);
                item.NavigationComplexState.Subscribe(_problems, cancel2);
                NavigationComplex.Update(item.NavigationComplexState.Value);
                _problems.OnNext(item.NavigationComplexState.Value);
            }
        }

        /// <summary>
        /// Имя маяка в конфигурации
        /// </summary>
        public string Name { get; private set; }

        public DmNavComplexViewModel NavigationComplex { get; set; }

        /// <summary>
        /// Returns null for every context, so no cached view is handed back for this view model.
        /// </summary>
        public override object GetView(object context= null) => null;

        public StatusLabelViewModel Connection
        {
            get { return _connection; }
            set
            {
                if (Equals(value, _connection)) return;
                _connection = value;
                NotifyOfPropertyChange(() => Connection);
            }
        }
        

        public StatusLabelViewModel Mode
        {
            get { return _mode; }
            set
            {
                if (Equals(value, _mode)) return;
                _mode = value;
                NotifyOfPropertyChange(() => Mode);
            }
        }

        public StatusLabelViewModel Rating
        {
            get { return _rating; }
            set
            {
                if (Equals(value, _rating)) return;
                _rating = value;
                NotifyOfPropertyChange(() => Rating);
            }
        }

        /// <summary>
        /// The setter is private, so only Init assigns this label.
        /// </summary>
        public StatusLabelViewModel IntegralRating
        {
            get { return _integralRating; }
            private set
            {
                if (Equals(value, _integralRating)) return;
                _integralRating = value;
                NotifyOfPropertyChange(() => IntegralRating);
            }
        }

        public StatusLabelViewModel State
        {
            get { return _state; }
            set
            {
                if (Equals(value, _state)) return;
                _state = value;
                NotifyOfPropertyChange(() => State);
            }
        }

        /// <summary>
        /// Assigned once in Init, with the item and the auth service.
        /// </summary>
        public ControlButtonsViewModel Control
        {
            get { return _control; }
            private set
            {
                if (Equals(value, _control)) return;
                _control = value;
                NotifyOfPropertyChange(() => Control);
            }
        }

        public StatusLabelViewModel<ObjectArgs> Kit1Rank
        {
            get { return _kit1Rank; }
            set
            {
                if (Equals(value, _kit1Rank)) return;
                _kit1Rank = value;
                NotifyOfPropertyChange(() => Kit1Rank);
            }
        }

        public StatusLabelViewModel<ObjectArgs> Kit2Rank
        {
            get { return _kit2Rank; }
            set
            {
                if (Equals(value, _kit2Rank)) return;
                _kit2Rank = value;
                NotifyOfPropertyChange(() => Kit2Rank);
            }
        }

        public StatusLabelViewModel<ObjectArgs> Kit1State
        {
            get { return _kit1State; }
            set
            {
                if (Equals(value, _kit1State)) return;
                _kit1State = value;
                NotifyOfPropertyChange(() => Kit1State);
            }
        }

        public StatusLabelViewModel<ObjectArgs> Kit2State
        {
            get { return _kit2State; }
            set
            {
                if (Equals(value, _kit2State)) return;
                _kit2State = value;
                NotifyOfPropertyChange(() => Kit2State);
            }
        }


        /// <summary>
        /// Forwards a mouse press on the beacon to GoToMe.
        /// </summary>
        public void MouseDown()
        {
            GoToMe();
        }

        /// <summary>
        /// Copies the overall device status into the integral rating label. Its text is the display
        /// name of that same status; for example, Unknown shows the display name of Unknown.
        /// </summary>
        private void UpdateStatus(Dm734Status dm734Status)
        {
            IntegralRating.Status = dm734Status;
            IntegralRating.Value = Dm734V4.GetDisplayName(dm734Status);
            
        }

        /// <summary>
        /// A null argument means no data, which is shown as disconnected. In that case the labels
        /// keep their last values. Otherwise the link state and the environment flag are updated
        /// first. After that, either all labels become unknown or each updatable label re-evaluates
        /// its functions against the new data.
        /// </summary>
        private void Update(ObjectArgs objectArgs)
        {
            if (objectArgs == null)
            {
                IsConnected = false;
                return;
            }
            // Any link value other than None counts as connected. This is set before the
            // missing-device check, so connectivity still shows even when the labels go unknown.
            IsConnected = objectArgs.Link != EDm73xLinkStateEnum.None;
            IsEnvironment = objectArgs.Env_valid;
            if (objectArgs.Device_missed || objectArgs.Device_type_missmath)
            {
                // A missing device or a device type mismatch overrides every field of the data.
                // The per-label update is skipped so that no stale or invalid values show.
                SetToUnknown(Items);
                return;
            }
            // Children that do not implement IUpdatable<ObjectArgs> become null under the cast and
            // are dropped by IgnoreNulls. The integral rating label is one of these.
            foreach (var o in Items.Select(a => a as IUpdatable<ObjectArgs>).IgnoreNulls())
                o.Update(objectArgs);
        }

        /// <summary>
        /// Applies to every item, the integral rating label included. That label regains a real
        /// value only on the next UpdateStatus call.
        /// </summary>
        private static void SetToUnknown(IEnumerable<StatusLabelViewModel> items)
        {
            foreach (var o in items)
            {
                o.Status = Net.Services.DmV4.Dm734Status.Unknown;
                o.Value = Dm734V4.GetDisplayName(Net.Services.DmV4.Dm734Status.Unknown);
            }
        }

        public bool IsConnected
        {
            get { return _isConnected; }
            set
            {
                // An equal value returns early, so repeated state messages raise no change
                // notification.
                if (value == _isConnected) return;
                _isConnected = value;
                NotifyOfPropertyChange(() => IsConnected);
            }
        }

        public bool IsEnvironment
        {
            get { return _isEnvironment; }
            set
            {
                if (value == _isEnvironment) return;
                _isEnvironment = value;
                NotifyOfPropertyChange(() => IsEnvironment);
            }
        }

        /// <summary>
        /// Disposal happens only when the conductor closes this item. A plain deactivation keeps
        /// the subscriptions running.
        /// </summary>
        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
            if (close)
                Dispose();
        }

        public void Dispose()
        {
            // CompareExchange returns the previous value. A return of 1 means an earlier call has
            // already disposed the object, so repeated or concurrent calls leave the source
            // untouched.
            if (1 == Interlocked.CompareExchange(ref _isDisposed,1,0))
                return;
            // Cancelling the source cancels the linked token, which ends every subscription made
            // in Init.
            _cancel.Cancel(false);
            _cancel.Dispose();
        }

        public void GoToMe()
        {
            // Raises a SelectMeEvent that carries this view model through Buble.
            this.Buble(new SelectMeEvent(this));
        }
    }
}
