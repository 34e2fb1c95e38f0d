/*
 * Connects a window to one device at a virtual path and builds its panels. Init opens the complex
 * configurator, starts the RCU driver with a two-second timeout, and subscribes twice to its
 * status stream so each kit's tab caption gains an asterisk while that kit is active. It then
 * starts the DME2 driver with the configurator, creates the two per-kit RTT view models, and fills
 * the right panel from RCU streams. Subscriptions go into Handlers and drivers into AsyncHandlers
 * of the base class. Any failure along this chain shows an error and ends the progress indicator
 * with the error flag.
 */
using System;
using System.ComponentModel.Composition;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using ElbeBex.Core.Extentions;
using ElbeBex.UrbNet;
using ElbeBex.View;
using IAsyncDisposable = ElbeBex.UrbNet.IAsyncDisposable;

namespace ElbeBex.Rcu
{
    /// <summary>
    /// MEF shares one instance of this view model within the container instead of creating one per
    /// import.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class DME2WindowViewModel:BaseWindowViewModel
    {
        [ImportingConstructor]
        public DME2WindowViewModel(IWindowManager windowManager)
            : base(windowManager)
        {
            // These initial captions equal the templates below formatted with an empty argument,
            // which is what a status showing an inactive kit produces.
            DisplayName = "центр управления";
            Kit1DisplayName = "Первый комплект |";
            Kit2DisplayName = "Второй комплект |";
        }

        private ComplexStateViewModel _complexState;
        private SwitchingKitsViewModel _complexControl;
        private EnvironmentViewModel _environment;
        private PowerSupplyViewModel _powerSupplyKit1;
        private PowerSupplyViewModel _powerSupplyKit2;
        private IRcuDriver _rcu;
        private ICfgComplexDevice _cfg;
        private IDME2Driver _dme;

        /// <summary>
        /// The {0} slot receives " *" when the kit is active and "" otherwise, so an active first
        /// kit reads "Первый комплект * |".
        /// </summary>
        private string Kit1DisplayNameTemplate = "Первый комплект{0} |";
        private string Kit2DisplayNameTemplate = "Второй комплект{0} |";

        private Dme2RttViewModel _kit1Rtt;
        private Dme2RttViewModel _kit2Rtt;

        private string _kit1DisplayName;
        private string _kit2DisplayName;
        private int _selectedIndex;

        private string _virtualPath;
        private KitStatViewModel _kitStat;

        /// <summary>
        /// The steps are ordered by dependency: the configurator must be open before the DME2
        /// driver is initialized with it, and InitRtt needs the started DME2 driver.
        /// </summary>
        public async Task Init(DeviceInfo info)
        {
            _virtualPath = info.VirtualPath;

            try
            {
                SubjectText = info.DisplayName;
                StartProcess("Подключение к устройству");
                //Подключаем конфигуратор комплекса
                _cfg = await UrbNetHelper.GetCfgComplex(UrbNetService.Instance).OpenDevice(info.VirtualPath);
                //Подключаем драйвер RCU
                AsyncHandlers.Add((IAsyncDisposable) (_rcu = UrbNetHelper.GetRcu(UrbNetService.Instance)));
                await _rcu.Init(info.VirtualPath, TimeSpan.FromSeconds(2));
                // Two separate subscriptions on the same status stream each rewrite only one
                // caption from the kit state in every status update.
                Handlers.Add(
                    _rcu.Status.Subscribe(
                        s => { Kit1DisplayName = Kit1DisplayNameTemplate.FormatWith(s.Kit1.State.Value == KitStateEnum.Active ? " *" : ""); }));
                Handlers.Add(
                    _rcu.Status.Subscribe(
                        s => { Kit2DisplayName = Kit2DisplayNameTemplate.FormatWith(s.Kit2.State.Value == KitStateEnum.Active ? " *" : ""); }));
                AsyncHandlers.Add((IAsyncDisposable) (_dme = UrbNetHelper.GetDME2(UrbNetService.Instance)));  
                await _dme.Init(info.VirtualPath, _cfg);
                InitRtt(_dme);
                // InitRightPanel is async void and is not awaited, so it shows a failure in
                // KitStat.Init itself.
                InitRightPanel(_rcu);


                // The false flag here and true in the catch block mark success versus failure of
                // the connection.
                StopProcess("Успешно подключились к устройству", false);
            }
            catch (Exception e)
            {
                WindowManager.ShowError("Ошибка подключения", "Ошибка при подключении к устройству", e);
                StopProcess("Ошибка при подключении к устройству", true);
            }
        }

        public string Kit1DisplayName
        {
            get { return _kit1DisplayName; }
            set
            {
                // Equal values return early so bindings are notified only on a real change; the
                // other properties follow the same pattern.
                if (value == _kit1DisplayName) return;
                _kit1DisplayName = value;
                NotifyOfPropertyChange(() => Kit1DisplayName);
            }
        }

        public string Kit2DisplayName
        {
            get { return _kit2DisplayName; }
            set
            {
                if (value == _kit2DisplayName) return;
                _kit2DisplayName = value;
                NotifyOfPropertyChange(() => Kit2DisplayName);
            }
        }

        /// <summary>
        /// Everything before the await runs synchronously when Init calls this method, so the
        /// state, control, environment and power panels exist before Init reports success.
        /// ComplexState receives both connection and full status notifications, while Environment
        /// and the two power supply panels receive only their slice of each status.
        /// </summary>
        private async void InitRightPanel(IRcuDriver rcu)
        {
            ComplexState = new ComplexStateViewModel(false);
            Handlers.Add(rcu.Connection.Subscribe(ComplexState));
            Handlers.Add(rcu.Status.Subscribe(ComplexState));
            ComplexControl = new SwitchingKitsViewModel(rcu);
            Environment = new EnvironmentViewModel();

            Handlers.Add(
            rcu.Status.Select(s => s.Environment).Subscribe(Environment));
            PowerSupplyKit1 = new PowerSupplyViewModel();
            Handlers.Add(
                rcu.Status.Select(s => s.Suply1).Subscribe(PowerSupplyKit1));
            PowerSupplyKit2 = new PowerSupplyViewModel();
            Handlers.Add(
                rcu.Status.Select(s => s.Suply2).Subscribe(PowerSupplyKit2));
            // KitStat is published before its Init completes so the view can bind to it, and the
            // disposable returned by Init joins Handlers.
            KitStat = new KitStatViewModel();
            try
            {
                Handlers.Add(await KitStat.Init(_virtualPath));
            }
            catch (Exception e)
            {
                // This catch runs after the caller may already have reported success, so the
                // failure is shown again with the error flag.
                WindowManager.ShowError("Ошибка подключения", "Ошибка при подключении к устройству", e);
                StopProcess("Ошибка при подключении к устройству", true);
            }
        }

        public KitStatViewModel KitStat
        {
            get { return _kitStat; }
            set
            {
                if (Equals(value, _kitStat)) return;
                _kitStat = value;
                NotifyOfPropertyChange(() => KitStat);
            }
        }

        public ComplexStateViewModel ComplexState
        {
            get { return _complexState; }
            set
            {
                if (Equals(value, _complexState)) return;
                _complexState = value;
                NotifyOfPropertyChange(() => ComplexState);
            }
        }

        public SwitchingKitsViewModel ComplexControl
        {
            get { return _complexControl; }
            set
            {
                if (Equals(value, _complexControl)) return;
                _complexControl = value;
                NotifyOfPropertyChange(() => ComplexControl);
            }
        }

        public EnvironmentViewModel Environment
        {
            get { return _environment; }
            set
            {
                if (Equals(value, _environment)) return;
                _environment = value;
                NotifyOfPropertyChange(() => Environment);
            }
        }

        public PowerSupplyViewModel PowerSupplyKit1
        {
            get { return _powerSupplyKit1; }
            set
            {
                if (Equals(value, _powerSupplyKit1)) return;
                _powerSupplyKit1 = value;
                NotifyOfPropertyChange(() => PowerSupplyKit1);
            }
        }

        public PowerSupplyViewModel PowerSupplyKit2
        {
            get { return _powerSupplyKit2; }
            set
            {
                if (Equals(value, _powerSupplyKit2)) return;
                _powerSupplyKit2 = value;
                NotifyOfPropertyChange(() => PowerSupplyKit2);
            }
        }

        /// <summary>
        /// After notifying, a change refreshes the configuration of the newly selected kit on a
        /// separate task that nobody awaits: index 0 selects Kit1Rtt, any other index Kit2Rtt.
        /// </summary>
        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                if (value == _selectedIndex) return;
                _selectedIndex = value;
                NotifyOfPropertyChange(() => SelectedIndex);
                if (SelectedIndex == 0)
                    Task.Factory.StartNew(() => Kit1Rtt.UpdateConfig());
                else
                    Task.Factory.StartNew(() => Kit2Rtt.UpdateConfig());
            }
        }

        /// <summary>
        /// Both RTT view models share one DME2 driver and differ only by kit; the assignment
        /// expression yields the new instance, so each is also added to Handlers.
        /// </summary>
        private void InitRtt(IDME2Driver dme)
        {
            Handlers.Add(Kit1Rtt = new Dme2RttViewModel(dme, DME2Kit.Kit1));
            Handlers.Add(Kit2Rtt = new Dme2RttViewModel(dme, DME2Kit.Kit2));
            SelectedIndex = 0;
        }

        public Dme2RttViewModel Kit2Rtt
        {
            get { return _kit2Rtt; }
            set
            {
                if (Equals(value, _kit2Rtt)) return;
                _kit2Rtt = value;
                NotifyOfPropertyChange(() => Kit2Rtt);
            }
        }

        public Dme2RttViewModel Kit1Rtt
        {
            get { return _kit1Rtt; }
            set
            {
                if (Equals(value, _kit1Rtt)) return;
                _kit1Rtt = value;
                NotifyOfPropertyChange(() => Kit1Rtt);
            }
        }
    }
}
