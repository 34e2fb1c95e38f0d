/*
 * Builds a side panel that keeps a fixed set of child screens active together: complex status,
 * control, shared links, kit statistics, environment and two power supplies. The constructor
 * creates the children. The async Init(IBeacon) then fetches the RCU card once and subscribes the
 * children to the driver's streams, passing one shared cancellation token to each subscription.
 * Dispose runs when called directly or through OnDeactivate on close; it cancels that token and
 * disposes each child that implements IDisposable, and a guard lets it run only once. Visibility
 * is the only value saved to and restored from a profile.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommonKit;
using CommonKit.Configuration;
using ElbeBex.Core;
using ElbeBex.Core.Config;
using ElbeBex.Core.Profiles;
using ElbeBex.DeviceBrowser;
using ElbeBex.UrbNet;
using DeviceInfo = ElbeBex.UrbNet.DeviceInfo;
using Caliburn.Micro;
using Net.Services;
using Net.Services.Beacons;
using Net.Services.Trace;

namespace ElbeBex.RcuV2
{
    public class RightPanelViewModel : VerticalPanelViewModel, IDisposable, ISupportProfiles, IWidget
    {
        private readonly IWindowManager _windowManager;

        private readonly IAuthService _authService;

        private readonly IMapService _map;

        private readonly RcuCTracer _rcuTracer;

        public IObservableCollection<MenuItem> Menu { get; } = new BindableCollection<MenuItem>();

        private bool _isHighlighted;

        public RightPanelViewModel(IWindowManager windowManager, IAuthService authService, IMapService map, RcuCTracer rcuTracer, CancellationToken cancel, DeviceInfo info)
        {
            if (windowManager == null) throw new ArgumentNullException(nameof(windowManager));
            if (authService == null) throw new ArgumentNullException(nameof(authService));
            if (map == null) throw new ArgumentNullException(nameof(map));

            DisplayName = RS.RightPanelViewModel_RightPanelViewModel_DisplayName;
            _windowManager = windowManager;
            _authService = authService;
            _map = map;
            _rcuTracer = rcuTracer;
            
            // Children are added in this order, which is the order of Items; the AllActive
            // conductor keeps all of them active at once.
            Items.Add(ComplexStatus = new ComplexStatusViewModel());
            Items.Add(Control = new ControlPanelViewModel());
            // The shared-links child receives every IDeviceAppLink registered in IoC along with
            // the current device.
            Items.Add(SharedLinks = new SharedLinksViewModel(IoC.GetAll<IDeviceAppLink>(), info));
            Items.Add(KitStatistic = new KitStatisticViewModel(authService));
            Items.Add(Environment = new EnvironmentViewModel());

            // Each supply view model gets a selector that picks its own supply from the status
            // object it receives.
            Items.Add(Supply1 = new PowerSupplyViewModel(c => c.Supply1) { DisplayName = RS.RightPanelViewModel_PowerSupply1 });
            Items.Add(Supply2 = new PowerSupplyViewModel(c => c.Supply2) { DisplayName = RS.RightPanelViewModel_PowerSupply2 });
        }

        public SharedLinksViewModel SharedLinks { get; }

        /// <summary>
        /// Being async void, callers cannot await it, and an exception from GetCard is raised on
        /// the synchronization context instead of being returned.
        /// </summary>
        public async void Init(IBeacon driver)
        {
            var c = await driver.Rcu.GetCard();
            // The panel may be disposed while the card is awaited; continuing would read Token
            // from a disposed CancellationTokenSource, which throws ObjectDisposedException.
            if (Volatile.Read(ref _isDisposed) != 0) return;
            ComplexStatus.Init(c);
            driver.ComplexStatus.Subscribe(ComplexStatus, _cancellationTokenSource.Token);
            driver.Connection.Subscribe(ComplexStatus, _cancellationTokenSource.Token);
            driver.ComplexStatus.Subscribe(Control, _cancellationTokenSource.Token);
            driver.ComplexStatus.Subscribe(Environment, _cancellationTokenSource.Token);
            KitStatistic.Init(driver.KitStatistic, _rcuTracer, c);
            driver.ComplexStatus.Subscribe(Supply1, _cancellationTokenSource.Token);
            driver.ComplexStatus.Subscribe(Supply2, _cancellationTokenSource.Token);
            // The control panel is initialized last and is the only child given the window
            // manager, auth service, map and tracer.
            Control.Init(driver.Rcu, c, _windowManager, _authService, _map, _rcuTracer);
        }

        private bool _isVisible = true;

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (value == _isVisible) return;
                _isVisible = value;
                NotifyOfPropertyChange(() => IsVisible);
            }
        }

        /// <summary>
        /// The widget-interface Init does no work: it marks IsInit and completes synchronously with
        /// true.
        /// </summary>
        public Task<bool> Init(CancellationToken cancelToken)
        {
            IsInit = true;
            return Task.FromResult(true);
        }

        public bool IsInit { get; set; }

        public bool IsHighlighted
        {
            get { return _isHighlighted; }
            set
            {
                if (value == _isHighlighted) return;
                _isHighlighted = value;
                NotifyOfPropertyChange(() => IsHighlighted);
            }
        }

        /// <summary>
        /// GetHighlight and LostHighlight only toggle IsHighlighted, which notifies only on a real
        /// change.
        /// </summary>
        public void GetHighlight()
        {
            IsHighlighted = true;
        }

        public void LostHighlight()
        {
            IsHighlighted = false;
        }

        public ControlPanelViewModel Control { get; set; }

        public ComplexStatusViewModel ComplexStatus { get; }

        public KitStatisticViewModel KitStatistic { get; }

        public EnvironmentViewModel Environment { get; }

        public PowerSupplyViewModel Supply1 { get; }

        public PowerSupplyViewModel Supply2 { get; }

        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
            // Only a closing deactivation disposes; a plain deactivation keeps the subscriptions
            // running.
            if (close)
                Dispose();
        }

        private int _isDisposed;
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        public void Dispose()
        {
            // The first caller swaps 0 for 1 and proceeds; later callers see 1 and return, so the
            // token source is never cancelled or disposed twice.
            if (Interlocked.CompareExchange(ref _isDisposed, 1, 0) == 1) return;
            // Cancel comes before Dispose so subscriptions holding the token are signalled;
            // passing false runs all registered callbacks even if one throws.
            _cancellationTokenSource.Cancel(false);
            _cancellationTokenSource.Dispose();
            // Children that do not implement IDisposable are skipped.
            Items.Select(c => c as IDisposable).IgnoreNulls().ForEach(c => c.Dispose());
        }

        public void Load(IProfile profile)
        {
            var p = profile.Get<RightPanelProfile>();
            IsVisible = p.IsVisible;
        }

        /// <summary>
        /// Writes a fresh profile object, so IsVisible is the only value stored.
        /// </summary>
        public void Save(IProfile profile)
        {
            profile.Set(new RightPanelProfile { IsVisible = IsVisible });
        }

        private void CreateMenu()
        {
            // The checkable item reads and writes ComplexStatus.BeepOff through the getter and
            // setter lambdas.
            Menu.Add(new CheckableMenuItem(RS.RightPanelViewModel_CreateMenu_Mute_Audio, () => ComplexStatus.BeepOff, c => ComplexStatus.BeepOff = c));
        }
    }

    /// <summary>
    /// Profile section named "RightPanelProfile"; InternalValidate is empty, so any stored
    /// IsVisible value is accepted.
    /// </summary>
    public class RightPanelProfile : ExtendedConfig
    {
        public RightPanelProfile() : base("RightPanelProfile") { }

        public bool IsVisible { get; set; }

        public override void InternalValidate()
        {
        }

    }

    /// <summary>
    /// A collection conductor in which every child screen is active at the same time.
    /// </summary>
    public class VerticalPanelViewModel : Conductor<Screen>.Collection.AllActive { }
}
