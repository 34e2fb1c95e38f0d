/*
 * Control center window for a DME device, organized as a conductor whose Items hold telemetry tabs
 * and whose CommonItems hold the shared panels. Init starts the RCU driver with a one-second
 * timeout, adds complex state and kit switching to CommonItems, loads kit statistics, then starts
 * the DME driver with that RCU driver and limits read from dme_limits.json. It builds three RTT
 * tabs, for answer delay, transmitter and impulse, each with one stream view model per telemetry
 * stream. Closing disposes the drivers and streams before the base close check runs.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using NLog;
using ElbeBex.Core.Extentions;
using ElbeBex.UrbNet;
using ElbeBex.View;

namespace ElbeBex.Rcu
{
    [Export]
    public class DmeWindowViewModel : Conductor<IScreen>.Collection.OneActive
    {
        readonly Logger _logger = LogManager.GetCurrentClassLogger();
        readonly IWindowManager _windowManager;
        private IRcuDriver _rcu;
        private SwitchingKitsViewModel _switchCotnrol;
        private IDMEDriver _dme;
        private RttViewModel _rtt1;
        private RttViewModel _rtt2;
        private RttViewModel _rtt3;
        private ComplexStateViewModel _complexState;
        private KitStatViewModel _kitStat;


        [ImportingConstructor]
        public DmeWindowViewModel(IWindowManager windowManager)
        {
            _windowManager = windowManager;
            CommonItems = new BindableCollection<IScreen>();
            DisplayName = "Центр управления";
        }


        public async Task Init(DeviceInfo info)
        {
            try
            {
                DisplayName = "Центр управления: " + info.DisplayName;
                _rcu = UrbNetHelper.GetRcu(UrbNetService.Instance);
                _logger.Trace("init RCU driver");
                // The RCU driver must be initialized first because the DME driver receives it in
                // its own Init below.
                await _rcu.Init(info.VirtualPath, TimeSpan.FromSeconds(1));
                _complexState = new ComplexStateViewModel(false);
                _rcu.Connection.Subscribe(_complexState);
                _rcu.Status.Subscribe(_complexState);
                CommonItems.Add(_complexState);
                _switchCotnrol = new SwitchingKitsViewModel(_rcu);
                CommonItems.Add(_switchCotnrol);
                KitStat = new KitStatViewModel();
                await KitStat.Init(info.VirtualPath);
                _dme = UrbNetHelper.GetDme(UrbNetService.Instance);
                // Limits are read before DME initialization because they are passed into it.
                var limits = GetLimits();
                await _dme.Init(info.VirtualPath, _rcu, TimeSpan.FromSeconds(2),limits);
                _rtt1 =new RttViewModel(){DisplayName = "Задержка ответа"};
                _rtt1.Items.AddRange(_dme.DelayAnswerTelemetry().Select(s => new RttStreamViewModel(s)));
                Items.Add(_rtt1);
                _rtt2 = new RttViewModel() { DisplayName = "Передатчик" };
                _rtt2.Items.AddRange(_dme.TransmitterTelemetry().Select(s => new RttStreamViewModel(s)));
                Items.Add(_rtt2);
                _rtt3 = new RttViewModel() { DisplayName = "Импульс" };
                _rtt3.Items.AddRange(_dme.ImpulsTelemetry().Select(s => new RttStreamViewModel(s)));
                Items.Add(_rtt3);
            }
            catch (Exception e)
            {
                // A failure at any step leaves whatever tabs and panels were added before it in
                // place, and the error is both shown and logged.
                _windowManager.ShowError("Ошибка запуска задачи", "Произошла ошибка при запуске\nцентра управления DME", e);
                _logger.Error(e, "Error init DME control center view");
            }
        }

        /// <summary>
        /// The file sits in the application base directory; if absent it is first written with
        /// serialized defaults and then read back, and any IO or JSON error is logged and yields
        /// default limits.
        /// </summary>
        private DMEDriverLimits GetLimits()
        {
            var how = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dme_limits.json");

            try
            {

                if (!System.IO.File.Exists(how))
                {
                    System.IO.File.WriteAllText(how, Newtonsoft.Json.JsonConvert.SerializeObject(new DMEDriverLimits()));
                }
                return Newtonsoft.Json.JsonConvert.DeserializeObject<DMEDriverLimits>(System.IO.File.ReadAllText(how));
            }
            catch (Exception e)
            {
                _logger.Error(e);
                return new DMEDriverLimits();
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

        public void OpenShell()
        {
            IoC.Get<IWindowManager>().BackToShell();
            TryClose(null);
        }

        /// <summary>
        /// The callback reaches the base check only after Dispose has finished awaiting both
        /// drivers.
        /// </summary>
        public override async void CanClose(Action<bool> callback)
        {
            await Dispose();
            base.CanClose(callback);
        }

        public BindableCollection<IScreen> CommonItems { get; private set; }

        /// <summary>
        /// The DME driver, which was given the RCU driver in Init, is disposed before it; the null
        /// checks cover an Init that failed before a driver or tab was created.
        /// </summary>
        private async Task Dispose()
        {
            if (_dme != null) await _dme.DisposeAsync();
            if (_rcu != null) await _rcu.DisposeAsync();
            _rtt1?.Items.ForEach(s => s.Dispose());
            _rtt1?.Items.Clear();
            _rtt2?.Items.ForEach(s => s.Dispose());
            _rtt2?.Items.Clear();
            _rtt3?.Items.ForEach(s => s.Dispose());
            _rtt3?.Items.Clear();

            CommonItems.Clear();
            Items.Clear();
            CommonItems.Clear();
            KitStat?.Dispose();
        }
    }
}
