/*
 * Shared MEF export that offers the device-information window in the Settings group of the device
 * app links. CheckDevice accepts a device only when its ImplementIfc contains "CAPS" and the
 * current user holds SecureCapsVisiblePermission. Execute obtains the device's ICaps
 * asynchronously, then opens a CapsWindowViewModel for it.
 */
using System;
using System.Linq;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using Caliburn.Micro;
using ElbeBex.Core;
using ElbeBex.DeviceBrowser;
using ElbeBex.UrbNet;
using Net.Services.Caps;
using Net.Services;
using DeviceInfo = ElbeBex.UrbNet.DeviceInfo;

namespace ElbeBex.Caps
{
    [Export(typeof(IDeviceAppLink))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class CapsLink : IDeviceAppLink
    {
        private readonly IWindowManager _windowManager;
        private readonly IAuthService _auth;
        private readonly CompositionContainer _container;
        private readonly IUrbHost _host;

        public DeviceAppGroup Group { get; } = DeviceAppGroup.Settings;

        [ImportingConstructor]
        public CapsLink(IWindowManager windowManager, IAuthService auth, CompositionContainer container, IUrbHost host)
        {
            _windowManager = windowManager;
            _auth = auth;
            _container = container;
            _host = host;
            Title = RS.CapsLink_CapsLink_Info;
            // Resources are loaded first because the next line looks up the icon by key in the
            // application resources.
            ResourceLoader.EnsureResourcesLoaded();
            Icon = System.Windows.Application.Current.Resources["information_outline_icon"];
            OrderNumber = 0;
            auth.Accept(SecureCapsVisiblePermission.ID);
        }

        public object Icon { get; }

        public string Title { get; }

        public string Description { get; }

        public int OrderNumber { get; }
        public bool CheckDevice(DeviceInfo deviceInfo)
        {
            // True only when both the interface check and the permission check pass.
            return deviceInfo.ImplementIfc.Contains("CAPS") && _auth.Accept(SecureCapsVisiblePermission.ID);
        }

        public bool CanExecute(DeviceInfo deviceInfo) => true;

        /// <summary>
        /// async void: a failure while obtaining the ICaps is caught and logged here, and no window opens.
        /// </summary>
        public async void Execute(DeviceInfo info)
	    {
	        ICaps caps;
	        try
	        {
	            caps = await CapsHelpers.GetCaps(_host, info.VirtualPath, info.Vid);
	        }
	        catch (Exception ex)
	        {
	            NLog.LogManager.GetCurrentClassLogger().Error(ex);
	            return;
	        }
	        // The window takes ownership of caps and disposes it when it closes.
	        _windowManager.ShowWindow(new CapsWindowViewModel(caps, _auth));
	    }
    }
}
