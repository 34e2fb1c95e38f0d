/*
 * Registers a second device-browser entry for the same devices as DmRcuDeviceLink, using the same
 * permission and device checks, but it opens DmWindowViewModel instead of
 * DmRcuBaseWindowViewModel. Its title carries a V2 suffix so the two entries can be told apart.
 * Execute shows the window before starting its Init on a long-running task.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Collections.Generic; using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using ElbeBex.Core;
using ElbeBex.DeviceBrowser;
using Net.Services;
using ElbeBex.UrbNet;
using DeviceInfo = ElbeBex.UrbNet.DeviceInfo;

namespace ElbeBex.DmRcu
{
    [Export(typeof(IDeviceAppLink))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class DmRcuDeviceLinkV2 : IDeviceAppLink
    {
        private readonly IWindowManager _windowManager;
        private readonly IAuthService _auth;
        private readonly CompositionContainer _container;
        private readonly IUrbHost _host;
        private readonly IUserSettingsProvider _settings;

        [ImportingConstructor]
        public DmRcuDeviceLinkV2(IWindowManager windowManager, IAuthService auth, CompositionContainer container,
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
            // The suffix is appended to the same resource string the first link uses, so the two
            // titles differ only by it.
            Title = DmsRS.DmRcuDeviceLink_DmRcuDeviceLink_ControlCenter+" V2";
            ResourceLoader.EnsureResourcesLoaded();
            // EnsureResourcesLoaded merges the icon dictionary only once, so calling it again here
            // after the first link does nothing.
            Icon = Application.Current.Resources["server-network"];
            OrderNumber = int.MinValue;
        }

        public DeviceAppGroup Group => DeviceAppGroup.Maintenance;

        public object Icon { get; }

        public string Title { get; }

        public string Description { get; }

        public int OrderNumber { get; }

        public void Execute(DeviceInfo info)
        {
            // Unlike the first link, this window model is built without the window manager.
            var wnd = new DmWindowViewModel(_auth,_host);
            _windowManager.ShowWindow(wnd);
            Task.Factory.StartNew(() => wnd.Init(info.VirtualPath), TaskCreationOptions.LongRunning);
        }

        public bool CanExecute(DeviceInfo deviceInfo) => true;

        public bool CheckDevice(DeviceInfo deviceInfo)
        {
            // This is the same check as the first link: the permission, a Cid of 264 and a DMS
            // interface must all match, so any device that shows one entry also shows the other.
            return _auth.Accept("OpenDmRcuPermission") &&
                   deviceInfo.Cid == 264 &&
                   deviceInfo.ImplementIfc.Contains("DMS");
        }
    }
}
