/*
 * Exported once per container as a device-browser application link that opens the control-center
 * window for a chosen device. The constructor rejects a null window manager, auth, container or
 * host, stores the services, sets title and icon, and gives the link the lowest possible order
 * number. CheckDevice decides which devices get the link, and Execute shows a fresh window model,
 * then initializes it off the calling thread with the device's virtual path.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using Net.Services;
using ElbeBex.Core;
using ElbeBex.DeviceBrowser;
using ElbeBex.UrbNet;
using IWindowManager = Caliburn.Micro.IWindowManager;
using DeviceInfo = ElbeBex.UrbNet.DeviceInfo;

namespace ElbeBex.Gspn1Rcu
{
    [System.ComponentModel.Composition.Export(typeof(IDeviceAppLink))]
    [System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    public class Gspn1DeviceLink : IDeviceAppLink
    {
        private readonly IWindowManager _windowManager;
        private readonly IAuthService _auth;
        private readonly System.ComponentModel.Composition.Hosting.CompositionContainer _container;
        private readonly IUrbHost _host;
        private readonly IUserSettingsProvider _settings;

        [System.ComponentModel.Composition.ImportingConstructor]
        public Gspn1DeviceLink(IWindowManager windowManager, IAuthService auth, System.ComponentModel.Composition.Hosting.CompositionContainer container, IUrbHost host, IUserSettingsProvider settings)
        {
            if (windowManager == null)
                throw new ArgumentNullException("windowManager");

            if (auth == null)
                throw new ArgumentNullException("auth");

            if (container == null)
                throw new ArgumentNullException("container");

            if (host == null)
                throw new ArgumentNullException("host");

            _windowManager = windowManager;
            _auth = auth;
            _container = container;
            _host = host;
            _settings = settings;

            Title = "Центр управления ГСПН-1";

            // The merged dictionary is added before the icon is looked up in application
            // resources.
            ResourceLoader.EnsureResourcesLoaded();
            Icon = System.Windows.Application.Current.Resources["current-ac"];

            // int.MinValue is the smallest int, so any ascending sort by OrderNumber puts this
            // link first.
            OrderNumber = int.MinValue;
        }

        public DeviceAppGroup Group { get { return DeviceAppGroup.Tools; } }
        public object Icon { get; private set; }
        public string Title { get; private set; }
        public string Description { get; private set; }
        public int OrderNumber { get; private set; }

        public void Execute(DeviceInfo info)
        {
            var wnd = new GspnWindowViewModel(_windowManager, _auth, _host, _settings);

            _windowManager.ShowWindow(wnd);
            // Init runs on a long-running task after the window is shown, so showing the window
            // does not wait for it.
            Task.Factory.StartNew(() => wnd.Init(info.VirtualPath), TaskCreationOptions.LongRunning);
        }

        public bool CanExecute(DeviceInfo deviceInfo)
        {
            return true;
        }

        public bool CheckDevice(DeviceInfo deviceInfo)
        {
            // Both must hold: the user has the open permission and the device's Vid equals 0x1020;
            // the permission check runs first and short-circuits.
            return _auth.Accept(OpenGspn1RcuPermission.ID) && deviceInfo.Vid == 0x1020;
        }
    }
}
