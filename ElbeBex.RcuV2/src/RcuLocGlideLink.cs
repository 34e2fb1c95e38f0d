/*
 * Offers the RCU device windows as a device-browser application link. MEF exports it as one shared
 * IDeviceAppLink. CheckDevice decides whether a device qualifies: the user needs the
 * OpenRcuPermission grant, and the device needs one of four Cid values with "RCU_C" among its
 * interfaces. Execute resolves a display name through the infrastructure map service and builds
 * the view model for that Cid from the injected services, a profile storage export and two
 * tracers. It shows that window and then runs its Init on a long-running task, so initialization
 * runs off the calling thread.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ElbeBex.Core;
using ElbeBex.Core.Profiles;
using ElbeBex.DeviceBrowser;
using ElbeBex.RcuV2;
using ElbeBex.UrbNet;
using DeviceInfo = ElbeBex.UrbNet.DeviceInfo;
using Caliburn.Micro;
using Net.Services;
using Net.Services.Trace;
using Application = System.Windows.Application;

namespace ElbeBex.RcuV2
{
    /// <summary>
    /// Shared creation policy means every importer of IDeviceAppLink from the container gets this
    /// single instance.
    /// </summary>
    [Export(typeof(IDeviceAppLink))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class RcuLocGlideLink : IDeviceAppLink
    {
        private readonly IWindowManager _windowManager;
        private readonly IAuthService _auth;
        private readonly CompositionContainer _container;
        private readonly IUrbHost _host;
        private readonly IUserSettingsProvider _settings;
        private readonly IInfraDeviceMapService _infra;

        [ImportingConstructor]
        public RcuLocGlideLink(IWindowManager windowManager, IAuthService auth, CompositionContainer container, IUrbHost host, IUserSettingsProvider settings)
        {
            // Unlike the other services, the infrastructure map service comes from the
            // UrbNetService singleton, not from the importing constructor.
            _infra = UrbNetService.Instance.CreateService<IInfraDeviceMapService>();
            _windowManager = windowManager;
            _auth = auth;
            _container = container;
            _host = host;
            _settings = settings;
            Title = RS.RcuLocGlideLink_RcuLocGlideLink_Title;
            ResourceLoader.EnsureResourcesLoaded();
            // Looks the icon up by key in the application-wide resource dictionary, which yields
            // null if the key is absent; the resources are ensured loaded just before.
            Icon = Application.Current.Resources["appbar_medical_pulsev2"];
            // The smallest possible int, so any ascending sort by OrderNumber places this link
            // before every link with a larger value.
            OrderNumber = Int32.MinValue;
        }

        public DeviceAppGroup Group { get; }
        public object Icon { get; }
        public string Title { get; }
        public string Description { get; }
        public int OrderNumber { get; }

        public bool CheckDevice(DeviceInfo deviceInfo)
        {
            // Without this permission the method returns false for every device, whatever its Cid.
            if (_auth.Accept("OpenRcuPermission"))
            {
                // These four Cid values are also the cases handled in Execute, so a value added
                // here needs a matching case there, or the link is offered but opens nothing.
                if (deviceInfo.Cid == 416
                    || deviceInfo.Cid == 432
                    || deviceInfo.Cid == 464
                    || deviceInfo.Cid == 360)
                    return deviceInfo.ImplementIfc.Contains("RCU_C");
            }
            return false;
        }

        /// <summary>
        /// Always true; all filtering happens in CheckDevice.
        /// </summary>
        public bool CanExecute(DeviceInfo deviceInfo)
        {
            return true;
        }

        public void Execute(DeviceInfo info)
        {
            // Holding Control when the link is invoked turns off the splash screen of the window
            // opened below.
            var ctrlКeyDown = Keyboard.Modifiers.HasFlag(ModifierKeys.Control);

            // Blocks the calling thread until the full-name lookup completes.
            var displayName0 = _infra.GetDeviceFullName(info.VirtualPath).Result;
            // A null result falls back to the device's own DisplayName; otherwise the parts are
            // joined with dots, so parts A, B and C give "A.B.C".
            var displayName = displayName0 == null ? info.DisplayName : string.Join(".", displayName0);
            // A Cid with no case here opens nothing and raises no error.
            switch (info.Cid)
            {
                case 416:
                    var localizerWindow = new LocalizerWindowViewModel(_settings, _host, _windowManager, _container.GetExportedValue<IProfileStorage>(), _auth, _host.GetMap(), TracerFactory.GetTracerRcu(_host), TracerFactory.GetTracerTormeno(_host), info, displayName);
                    localizerWindow.IsDisabledSplashScreen = ctrlКeyDown;
                    _windowManager.ShowWindow(localizerWindow);
                    // Each case follows the same order: construct, set the splash flag, show, then
                    // start Init with the virtual path on a long-running task, so the window is
                    // already shown when Init begins.
                    Task.Factory.StartNew(() => localizerWindow.Init(info.VirtualPath), TaskCreationOptions.LongRunning);
                    break;
                case 432:
                    var glideWindow = new GlideWindowViewModel(_settings, _host, _windowManager, _container.GetExportedValue<IProfileStorage>(), _auth, _host.GetMap(), TracerFactory.GetTracerRcu(_host), TracerFactory.GetTracerTormeno(_host), info, displayName);
                    glideWindow.IsDisabledSplashScreen = ctrlКeyDown;
                    _windowManager.ShowWindow(glideWindow);
                    Task.Factory.StartNew(() => glideWindow.Init(info.VirtualPath), TaskCreationOptions.LongRunning);
                    break;
                case 464:
                    // This view model takes an extra leading tracer argument before the arguments
                    // the other cases share.
                    var ffmWindow = new FfmWindowViewModel(TracerFactory.GetTracerTormeno(_host), _settings, _host, _windowManager, _container.GetExportedValue<IProfileStorage>(), _auth, _host.GetMap(), TracerFactory.GetTracerRcu(_host), TracerFactory.GetTracerTormeno(_host), info, displayName);
                    ffmWindow.IsDisabledSplashScreen = ctrlКeyDown;
                    _windowManager.ShowWindow(ffmWindow);
                    Task.Factory.StartNew(() => ffmWindow.Init(info.VirtualPath), TaskCreationOptions.LongRunning);
                    break;
                case 360:
                    var dmeWindow = new DmeWindowViewModel(_settings, _host, _windowManager, _container.GetExportedValue<IProfileStorage>(), _auth, _host.GetMap(), TracerFactory.GetTracerRcu(_host), TracerFactory.GetTracerTormeno(_host), info, displayName);
                    dmeWindow.IsDisabledSplashScreen = ctrlКeyDown;
                    _windowManager.ShowWindow(dmeWindow);
                    Task.Factory.StartNew(() => dmeWindow.Init(info.VirtualPath), TaskCreationOptions.LongRunning);
                    break;
            }
        }
    }
}
