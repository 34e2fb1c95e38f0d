/*
 * Control-center screen for one device. Init connects an RCU driver, feeds its connection and
 * status streams into child screens shown in CommonItems, and then obtains a VOR driver. Two
 * real-time screens are activated as conducted items, and a timer polls VOR readings into them
 * once per second. Every subscription is pushed onto a stack so that closing the window can undo
 * it in reverse order before the drivers themselves are disposed. Closing is refused while Init is
 * still running.
 */
namespace ElbeBex.Rcu
{
    using Caliburn.Micro;
    using ElbeBex.UrbNet;
    using ElbeBex.View;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel.Composition;
    using System.Reactive;
    using System.Reactive.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// NonShared creation means every MEF import receives a fresh window model with its own drivers
    /// and subscriptions.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class VorWindowViewModel : Conductor<IScreen>.Collection.OneActive
    {
        /// <summary>
        /// Disposables are released last-in first-out in Dispose, so later subscriptions such as
        /// the timer and kit statistics end before earlier status feeds.
        /// </summary>
        private readonly Stack<IDisposable> _handlers = new Stack<IDisposable>();

        private IRcuDriver _rcu;
        private ComplexStateViewModel _complexState;
        private readonly IWindowManager _windowManager;

        private SwitchingKitsViewModel _switchCotnrol;
        private PowerSupplyViewModel _powerSuply1;
        private EnvironmentViewModel _env;
        private ICfgComplexDevice _cfg;
        private IObservable<long> _timer;
        private VorRttViewModel _rtt;
        private IVorDriver _vor;
        private PowerSupplyViewModel _powerSuply2;
        private KitStatViewModel _kitStat;
        /// <summary>
        /// Set to 1 while a Tick is in progress and reset to 0 at its end, so polls never overlap.
        /// </summary>
        private int _busy;
        private VorRttCommonViewModel _rtt2;

        [ImportingConstructor]
        public VorWindowViewModel(IWindowManager windowManager)
        {
            _windowManager = windowManager;
            CommonItems = new BindableCollection<IScreen>();
            DisplayName = "Центр управления VOR";
            // The timer is cold: nothing fires until Init subscribes it, and then the first tick
            // comes 100 ms later with further ticks every second.
            _timer = Observable.Timer(TimeSpan.FromMilliseconds(100), TimeSpan.FromSeconds(1));
        }

        public async Task Init(DeviceInfo info)
        {
            try
            {
                // While this is true, CanClose refuses to close, so drivers are not disposed
                // mid-initialisation.
                IsLoading = true;
                _rcu = UrbNetHelper.GetRcu(UrbNetService.Instance);
                await _rcu.Init(info.VirtualPath, TimeSpan.FromSeconds(2));

                _complexState = new ComplexStateViewModel(false);
                _handlers.Push(_rcu.Connection.Subscribe(_complexState));
                _handlers.Push(_rcu.Status.Subscribe(_complexState));
                CommonItems.Add(_complexState);

                _switchCotnrol = new SwitchingKitsViewModel(_rcu);
                CommonItems.Add(_switchCotnrol);

                _powerSuply1 = new PowerSupplyViewModel { DisplayName = "ИБП1" };
                _handlers.Push(_rcu.Status.Select(s => s.Suply1).Subscribe(_powerSuply1));
                CommonItems.Add(_powerSuply1);

                _powerSuply2 = new PowerSupplyViewModel { DisplayName = "ИБП2" };
                _handlers.Push(_rcu.Status.Select(s => s.Suply2).Subscribe(_powerSuply2));
                CommonItems.Add(_powerSuply2);

                _env = new EnvironmentViewModel();
                _handlers.Push(_rcu.Status.Select(s => s.Environment).Subscribe(_env));

                DisplayName = "Центр управления " + info.DisplayName;

                _vor = await UrbNetHelper.GetVor(UrbNetService.Instance, info.VirtualPath, _rcu);

                Rtt = new VorRttViewModel(_vor);
                Rtt2 = new VorRttCommonViewModel(_vor);

                ActivateItem(Rtt);
                ActivateItem(Rtt2);

                // The timer is subscribed only after Rtt, Rtt2 and _vor are assigned, because Tick
                // dereferences all three without null checks.
                _handlers.Push(_timer.Subscribe(_ => Tick()));

                _kitStat = new KitStatViewModel();
                _handlers.Push(await _kitStat.Init(info.VirtualPath));
                CommonItems.Add(_kitStat);

            }
            catch (Exception ex)
            {
                // A failure leaves any screens and subscriptions created so far in place; those
                // subscriptions are still released on close.
                _windowManager.ShowError(
                    "Ошибка запуска задачи",
                    "Произошла ошибка при запуске\nцентра управления VOR",
                    ex);
            }
            finally
            {
                IsLoading = false;
            }
        }

        public VorRttViewModel Rtt
        {
            get { return _rtt; }
            set
            {
                // Skipping equal values avoids raising a change notification when nothing changed.
                if (Equals(value, _rtt)) return;
                _rtt = value;
                NotifyOfPropertyChange(() => Rtt);
            }
        }

        public VorRttCommonViewModel Rtt2
        {
            get { return _rtt2; }
            set
            {
                if (Equals(value, _rtt2)) return;
                _rtt2 = value;
                NotifyOfPropertyChange(() => Rtt2);
            }
        }

        public async void Tick()
        {
            // Tick is async void and runs on each timer tick. If a poll takes 1.5 s, the tick at
            // 1.1 s finds _busy at 1 and returns immediately, without queuing.
            if (Interlocked.CompareExchange(ref _busy, 1, 0) == 1)
            {
                return;
            }

            try
            {
                // Bounds are read only on request. If ReadBounds throws, the flag stays true and
                // the read is retried on the next tick.
                if (Rtt.NeedUpdateBounds)
                {
                    var value = Rtt.Value;
                    var bounds = await _vor.ReadBounds();
                    value.OnNext(bounds);
                    Rtt.NeedUpdateBounds = false;
                }
                var task = await _vor.ReadAmpRtt();
                Rtt.Value.OnNext(task);
                Rtt2.Value.OnNext(task);

                var task2 = await _vor.ReadVorModRtt();
                Rtt.Value.OnNext(task2);
                Rtt2.Value.OnNext(task2);

                var task3 = await _vor.ReadMonDevRtt();
                Rtt.Value.OnNext(task3);
                Rtt2.Value.OnNext(task3);

                // A null result from any of the three reads marks both screens as powered off; all
                // three non-null clears the flag.
                Rtt2.PowerOff = Rtt.PowerOff = task == null || task2 == null || task3 == null;

                Rtt2.HasError = Rtt.HasError = false;
            }
            catch (Exception ex)
            {
                // Both screens get the same error state and message, so the two views stay
                // consistent.
                Rtt2.HasError = Rtt.HasError = true;
                Rtt2.Error = Rtt.Error = ex.Message;
                // OnError only marks each reading as failed; the next OnNext updates it and clears the mark.
                Rtt.Value.OnError(ex);
                Rtt2.Value.OnError(ex);
            }
            finally
            {
                _busy = 0;
            }
        }

        private bool IsLoading { get; set; }

        public void OpenShell()
        {
            IoC.Get<IWindowManager>().BackToShell();
            TryClose();
        }

        public override async void CanClose(Action<bool> callback)
        {
            // Declining during loading keeps Init from continuing against disposed drivers.
            if (IsLoading)
            {
                callback(false);
                return;
            }
            // Cleanup finishes before the base class decides whether the screen may close.
            await Dispose();
            base.CanClose(callback);
        }

        public BindableCollection<IScreen> CommonItems { get; private set; }

        private async Task Dispose()
        {
            // Popping until empty disposes each subscription exactly once, even if Init stopped
            // partway.
            while (_handlers.Count != 0)
            {
                _handlers.Pop()
                    .Dispose();
            }

            Items.Clear();
            // The null checks cover an Init that failed before a driver was obtained.
            if (_rcu != null)
            {
                await _rcu.DisposeAsync();
            }

            if (_cfg != null)
            {
                await _cfg.DisposeAsync();
            }

            if (_vor != null)
            {
                await _vor.DisposeAsync();
            }
        }
    }
}
