/*
 * Top of the event tree: a conductor of screens that makes itself the Parent of each added screen
 * and turns requests bubbled up from them into messages tunneled back down to all screens.
 * SelectMeTileEvent, TileMyStateChangedEvent and CauseMyStateChangedEvent come back as
 * SelectThisTileEvent, TileStateChangedEvent and CauseStateChangedEvent, so every hub screen
 * receives them. Manual refresh and speed changes reach derived classes through the empty virtual
 * hooks InternalManualRefresh and InternalPoolTimerChanged. A closing deactivation disposes the
 * screens and cancels CancelToken.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using Caliburn.Micro;
using ElbeBex.View;
using System.ComponentModel.Composition;
using ElbeBex.Core;

namespace ElbeBex.Diag
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class TileWindowViewModel : Conductor<Screen>.Collection.OneActive, IDisposable
        , IEventHub
        , IEventHanlde<SelectMeTileEvent>
        , IEventHanlde<TileMyStateChangedEvent>
        , IEventHanlde<SpeedUpPoolTimeEvent>
        , IEventHanlde<ManualRefreshEvent>
        , IEventHanlde<GoToCause>
        , IEventHanlde<CauseMyStateChangedEvent>
    {
        private bool _isBusy;
        /// <summary>
        /// Kept as the inverse of _isBusy only by the IsBusy setter; both start false until the
        /// constructor sets IsBusy to true.
        /// </summary>
        private bool _isNotBusy;
        private Screen _selectedScreen;
        /// <summary>
        /// Position in the parallel WellKnownPoolSpeed tables; starts at 0, the same entry the map
        /// screen shows at first.
        /// </summary>
        private int _speenIndex;
        private float _currentPoolSpeed1;
        private string _currentPoolSpeedName;

        /// <summary>
        /// Protected and cancelled only in Dispose, after the screens are disposed.
        /// </summary>
        protected readonly CancellationTokenSource CancelToken = new CancellationTokenSource();

        [ImportingConstructor]
        public TileWindowViewModel()
        {
            IsBusy = true;
            DisplayName = string.Empty;

            Items.CollectionChanged += Items_CollectionChanged;
        }

        /// <summary>
        /// Only Add sets Parent, so a screen put in through Replace does not get this as its
        /// Parent; the remaining actions are ignored.
        /// </summary>
        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (var item in e.NewItems)
                    {
                        ((Screen)item).Parent = this;
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                case NotifyCollectionChangedAction.Reset:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }


        public bool IsNotBusy
        {
            get { return _isNotBusy; }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (value == _isBusy) return;
                _isBusy = value;
                // Both fields change together and both properties are notified, so bindings to
                // either stay consistent.
                _isNotBusy = !value;
                NotifyOfPropertyChange(() => IsBusy);
                NotifyOfPropertyChange(() => IsNotBusy);
            }
        }



        public Screen SelectedScreen
        {
            get { return _selectedScreen; }
            set
            {
                if (Equals(value, _selectedScreen)) return;
                _selectedScreen = value;
                NotifyOfPropertyChange(() => SelectedScreen);
            }
        }

        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
            if (close)
                Dispose();
        }

        /// <summary>
        /// Every item is cast to IDisposable, so each screen in Items must implement it, or the
        /// cast throws before the token is cancelled.
        /// </summary>
        public void Dispose()
        {
            foreach (var item in Items.Cast<IDisposable>())
            {
                item.Dispose();
            }
            CancelToken.Cancel();
        }

        public virtual void Buble<TMessage>(TMessage msg)
        {
            (this as IEventHanlde<TMessage>)?.Hanlde(msg);
            (Parent as IEventHub)?.Buble(msg);
        }

        /// <summary>
        /// The message goes to this object first and then to each screen that is an IEventHub;
        /// other screens are skipped.
        /// </summary>
        public virtual void Tunnel<TMessage>(TMessage msg)
        {
            (this as IEventHanlde<TMessage>)?.Hanlde(msg);

            foreach (var screen in Items.Where(a=>a is IEventHub).Cast<IEventHub>())
            {
                screen.Tunnel(msg);
            }
        }

        /// <summary>
        /// Skips this object's own handler; Hanlde(GoToCause) uses it because calling Tunnel there
        /// would call that handler again and recurse without end.
        /// </summary>
        public void TunnelOnlyChilds<TMessage>(TMessage msg)
        {
            foreach (var screen in Items.Where(a => a is IEventHub).Cast<IEventHub>())
            {
                screen.Tunnel(msg);
            }
        }


        public virtual void Hanlde(SelectMeTileEvent message)
        {
            Tunnel(new SelectThisTileEvent(message.Tile));
        }

        public void Hanlde(TileMyStateChangedEvent message)
        {
            Tunnel(new TileStateChangedEvent(message.Tile, message.PrevState));
        }

        /// <summary>
        /// Cycles through the table. Example with three entries: index 2 becomes 3, which is not
        /// below the length, so it wraps to 0. The properties and the hook are updated before the
        /// tunnel, so screens receive the speed already in effect.
        /// </summary>
        public void Hanlde(SpeedUpPoolTimeEvent message)
        {
            _speenIndex++;
            if (_speenIndex >= WellKnownPoolSpeed.AvalableItems.Length)
                _speenIndex = 0;

            CurrentPoolSpeed = WellKnownPoolSpeed.AvalableItems[_speenIndex];
            CurrentPoolSpeedName = WellKnownPoolSpeed.AvalableItemsNames[_speenIndex];
            InternalPoolTimerChanged(CurrentPoolSpeed);
            Tunnel(new OnPoolTimerChangedEvent(CurrentPoolSpeed, CurrentPoolSpeedName));
        }

        public string CurrentPoolSpeedName
        {
            get { return _currentPoolSpeedName; }
            set
            {
                if (value == _currentPoolSpeedName) return;
                _currentPoolSpeedName = value;
                NotifyOfPropertyChange(() => CurrentPoolSpeedName);
            }
        }

        public float CurrentPoolSpeed
        {
            get { return _currentPoolSpeed1; }
            set
            {
                if (value.Equals(_currentPoolSpeed1)) return;
                _currentPoolSpeed1 = value;
                NotifyOfPropertyChange(() => CurrentPoolSpeed);
            }
        }

        protected virtual void InternalPoolTimerChanged(float currentSpeed)
        {

        }

        public void Hanlde(ManualRefreshEvent message)
        {
            InternalManualRefresh();
        }

        protected virtual void InternalManualRefresh()
        {

        }

        public virtual void Hanlde(GoToCause message)
        {
            TunnelOnlyChilds(message);
        }

        public void Hanlde(CauseMyStateChangedEvent message)
        {
            Tunnel(new CauseStateChangedEvent(message.Cause, message.PrevState, message.PrevReason));
        }
    }

    /// <summary>
    /// Immutable message carrying the changed cause together with the state and reason it had
    /// before the change; it is tunneled from the window to every hub screen.
    /// </summary>
    public class CauseStateChangedEvent
    {
        public CauseStateChangedEvent(CauseViewModel newCause, StateEnum prevState, string prevReason)
        {
            Cause = newCause;
            PrevReason = prevReason;
            PrevState = prevState;
        }

        public CauseViewModel Cause { get; }

        public string PrevReason { get; }

        public StateEnum PrevState { get; }
    }
}
