/*
 * Builds a control-centre window for one device. Init connects an RCU driver and then a marker
 * driver to the device's virtual path. It places the status, kit-switching, UPS and error panels
 * in CommonItems, and the telemetry, power supply and config screens in the conductor's Items.
 * Each subscription and disposable child is pushed onto _handlers. Closing is refused while Init
 * runs; otherwise CanClose disposes the handlers in reverse order, clears the tabs and releases
 * both drivers before deferring to the base. An Init failure is shown in an error dialog, and
 * whatever was built before it stays.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ElbeBex.Core;
using ElbeBex.DeviceBrowser;
using ElbeBex.UrbNet;
using Caliburn.Micro;
using ElbeBex.View;

namespace ElbeBex.Rcu
{
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public class MarkerWindowViewModel : Conductor<IScreen>.Collection.OneActive
    {
        private IRcuDriver _rcu;
        private ComplexStateViewModel _complexState;
        private readonly IWindowManager _windowManager;
        private SwitchingKitsViewModel _switchCotnrol;
        private MarkerConfigViewModel _config;
        private IMarkerDriver _marker;
        private MarkerRttViewModel _rtt;
        /// <summary>
        /// LIFO, so teardown disposes children and subscriptions in the reverse order of their
        /// creation.
        /// </summary>
        private readonly Stack<IDisposable> _handlers = new Stack<IDisposable>();
        private PowerSupplyViewModel _powerSuply1;
        private IIndicationPanelService _ip;
        private MarkerErrorsViewModel _errorState;
        private MarkerPowerSupplyViewModel _markerPowerSupply;

        [ImportingConstructor]
        public MarkerWindowViewModel(IWindowManager windowManager)
        {
            _windowManager = windowManager;

            CommonItems = new BindableCollection<IScreen>();


            DisplayName = RS.MarkerWindowViewModel_MarkerWindowViewModel_DisplayName;
        }

        /// <summary>
        /// IsLoading covers the whole run, including the failure path, so CanClose refuses to close
        /// mid-initialisation.
        /// </summary>
        public async Task Init(DeviceInfo info)
        {
            try
            {

                IsLoading = true;
                _rcu = UrbNetHelper.GetRcu(UrbNetService.Instance);
                
                // Awaited before any subscription, so the status panels attach to an initialised
                // driver.
                await _rcu.Init(info.VirtualPath, TimeSpan.FromSeconds(2));
                _complexState = new ComplexStateViewModel(false);
                // The state panel observes both the connection and status streams, and both
                // subscriptions are kept for teardown.
                _handlers.Push(_rcu.Connection.Subscribe(_complexState));
                _handlers.Push(_rcu.Status.Subscribe(_complexState));
                CommonItems.Add(_complexState);

                _switchCotnrol = new SwitchingKitsViewModel(_rcu);
                
                 CommonItems.Add(_switchCotnrol);

                _powerSuply1 = new PowerSupplyViewModel { DisplayName = "Состояние ИБП" };
                // Only the Suply1 part of each status update feeds the UPS panel.
                _handlers.Push(_rcu.Status.Select(s=>s.Suply1).Subscribe(_powerSuply1));
                
                CommonItems.Add(_powerSuply1);

                DisplayName = "Центр управления " + info.DisplayName;

                _marker = UrbNetHelper.GetMarker(UrbNetService.Instance);
                // Marker children are created only after this connect succeeds; if it throws, the
                // window keeps just the RCU panels.
                await _marker.Connect(info.VirtualPath);

                // Each marker child starts its own polling timer in its constructor, so pushing it
                // here is what stops that polling on close.
                _handlers.Push( _rtt = new MarkerRttViewModel(_marker));
                Items.Add(_rtt);
                _handlers.Push(_markerPowerSupply = new MarkerPowerSupplyViewModel(_marker));
                Items.Add(_markerPowerSupply);
                
                

                _handlers.Push(_config = new MarkerConfigViewModel(_marker));
                Items.Add(_config);
                
                _handlers.Push(_errorState = new MarkerErrorsViewModel(_marker));
                CommonItems.Add(_errorState);

                

            }
            catch (Exception exception)
            {
                _windowManager.ShowError("Ошибка запуска задачи", "Произошла ошибка при запуске\nцентра управления Marker", exception);
            }
            finally
            {
                IsLoading = false;
            }
        }
        

        /// <summary>
        /// Private and without change notification; only Init and CanClose use it.
        /// </summary>
        private bool IsLoading { get; set; }

        /// <summary>
        /// Returns to the main shell through the window manager resolved from IoC, then requests
        /// this window's own close.
        /// </summary>
        public void OpenShell()
        {
            IoC.Get<IWindowManager>().BackToShell();
            TryClose();
        }


        /// <summary>
        /// Runs as async void, so the callback is invoked only after both drivers are disposed.
        /// Closing during Init answers false at once; closing afterwards disposes first and then
        /// lets the base conductor decide.
        /// </summary>
        public override async void CanClose(Action<bool> callback)
        {
            if (IsLoading)
            {
                callback(false);
                return;
            }
            await Dispose();
            base.CanClose(callback);
        }

        public BindableCollection<IScreen> CommonItems { get; private set; }

        /// <summary>
        /// Pops until empty, so a repeated call finds no handlers left. Each driver is released
        /// only if Init got far enough to create it.
        /// </summary>
        private async Task Dispose()
        {
            while (_handlers.Count != 0)
            {
                _handlers.Pop().Dispose();
            }

            Items.Clear();


            if (_marker != null)
            {
                await _marker.DisposeAsync();
            }

            if (_rcu != null)
            {
                await _rcu.DisposeAsync();
            }
            
        }
    }
}
