/*
 * Registers, through MEF, a device-browser entry that opens the device control window for matching
 * devices. The constructor sets the entry's title, icon and order. CheckDevice filters devices by
 * permission and device data. Execute shows the window at once and runs its Init on a separate
 * long-running task.
 */
namespace ElbeBex.DmRcu
{
    using System;
    using System.ComponentModel.Composition;
    using System.ComponentModel.Composition.Hosting;
    using System.Collections.Generic; using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using Caliburn.Micro;
    using Core;
    using DeviceBrowser;
    using Net.Services;
    using UrbNet;
    using DeviceInfo = ElbeBex.UrbNet.DeviceInfo;

    [Export(typeof(IDeviceAppLink))]
    public class DmRcuDeviceLink : IDeviceAppLink
    {
        private readonly IWindowManager _windowManager;
        private readonly IAuthService _auth;
        private readonly CompositionContainer _container;
        private readonly IUrbHost _host;
        private readonly IUserSettingsProvider _settings;

        [ImportingConstructor]
        public DmRcuDeviceLink(IWindowManager windowManager, IAuthService auth, CompositionContainer container,
            IUrbHost host, IUserSettingsProvider settings)
        {
            if (windowManager == null)
            {
                throw new ArgumentNullException(nameof(windowManager));
            }

            if (auth == null)
            {
                throw new ArgumentNullException(nameof(auth));
            }

            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            if (host == null)
            {
                throw new ArgumentNullException(nameof(host));
            }

            _windowManager = windowManager;
            _auth = auth;
            _container = container;
            _host = host;
            _settings = settings;
            Title = DmsRS.DmRcuDeviceLink_DmRcuDeviceLink_ControlCenter;
            // The icon resources must be merged before the lookup below, because the
            // server-network key comes from the Icon.xaml dictionary that this call adds; without
            // it the lookup finds no key and Icon is null.
            ResourceLoader.EnsureResourcesLoaded();
            Icon = Application.Current.Resources["server-network"];
            // int.MinValue is the smallest possible order value.
            OrderNumber = int.MinValue;
        }

        public DeviceAppGroup Group => DeviceAppGroup.Maintenance;

        public object Icon { get; }

        public string Title { get; }

        public string Description { get; }

        public int OrderNumber { get; }

        public void Execute(DeviceInfo info)
        {
            var wnd = new DmRcuBaseWindowViewModel(_windowManager, _auth, _host);
            _windowManager.ShowWindow(wnd);
            // The window is shown first and Init runs separately, so the device load does not
            // block the caller. The task is not awaited; exceptions inside Init are caught by its
            // own error dialog.
            Task.Factory.StartNew(() => wnd.Init(info.VirtualPath), TaskCreationOptions.LongRunning);
        }

        public bool CanExecute(DeviceInfo deviceInfo) => true;

        public bool CheckDevice(DeviceInfo deviceInfo)
        {
            // && short-circuits, so the permission check runs first and the device fields are read
            // only when it passes; all three conditions must hold.
            return _auth.Accept("OpenDmRcuPermission") &&
                   deviceInfo.Cid == 264 &&
                   deviceInfo.ImplementIfc.Contains("DMS");
        }
    }
}
