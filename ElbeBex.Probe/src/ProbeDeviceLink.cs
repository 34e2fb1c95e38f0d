/*
 * Offers a device-browser action that opens a telemetry window for devices whose interfaces
 * include "PROBE", but only when the current user holds OpenProbePermission. CheckDevice and
 * CanExecute apply the same test. Execute checks the permission again, then runs ExecuteByPath on
 * a long-running task. ExecuteByPath builds a new ProbeWindowViewModel, adds the device path to
 * it, and shows the window on the UI thread. The constructor loads the shared icon dictionary
 * before it reads the "heart-pulse" resource.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using ElbeBex.Core;
using ElbeBex.DeviceBrowser;
using ElbeBex.UrbNet;
using Net.Services;
using DeviceInfo = ElbeBex.UrbNet.DeviceInfo;
using ElbeBex.View;

namespace ElbeBex.Probe
{
    [Export(typeof(IDeviceAppLink))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ProbeDeviceLink : IDeviceAppLink
    {
        private readonly IWindowManager _windowManager;
        private readonly IAuthService _auth;
        private readonly IUddbNetService _netService;

        [ImportingConstructor]
        public ProbeDeviceLink(IWindowManager windowManager, IAuthService auth, CompositionContainer container, IUrbHost host)
        {
            if (windowManager == null) throw new ArgumentNullException(nameof(windowManager));
            if (auth == null) throw new ArgumentNullException(nameof(auth));
            if (container == null) throw new ArgumentNullException(nameof(container));
            if (host == null) throw new ArgumentNullException(nameof(host));


            if (host == null) throw new ArgumentNullException(nameof(host));
            _windowManager = windowManager;
            _auth = auth;
            // The net service is taken from the host's own container rather than from the MEF
            // constructor arguments.
            _netService = host.IoC.Resolve<IUddbNetService>();
            Title = ProbeRS.ProbeDeviceLink_ProbeDeviceLink_DisplayName;

            ResourceLoader.EnsureResourcesLoaded();

            Icon = Application.Current.Resources["heart-pulse"];
            OrderNumber = 0;
        }

        public DeviceAppGroup Group { get; }
        public object Icon { get; }
        public string Title { get; }
        public string Description { get; }
        public int OrderNumber { get; }

        public bool CheckDevice(DeviceInfo deviceInfo)
        {
            // Both conditions must hold: the interface list must contain "PROBE" and the user must
            // hold the probe permission. A user without the permission sees the action rejected
            // even for a matching device.
            return deviceInfo.ImplementIfc.Contains("PROBE") && _auth.Accept(OpenProbePermission.ID);
        }

        public bool CanExecute(DeviceInfo deviceInfo)
        {
            return CheckDevice(deviceInfo);
        }

        public void Execute(DeviceInfo info)
        {
            // The permission is checked again here, so a call that skipped CanExecute still opens
            // nothing for a user without it.
            if(!_auth.Accept(OpenProbePermission.ID)) return;
            Task.Factory.StartNew(() => { ExecuteByPath(info.VirtualPath);}, TaskCreationOptions.LongRunning);
        }
        
        /// <summary>
        /// Runs on the background task that Execute started. The view model is built and filled off
        /// the UI thread, and only ShowWindow is marshalled to it. Any exception from resolving or
        /// adding the device is reported through an error dialog instead of being rethrown.
        /// </summary>
        public void ExecuteByPath(string path)
        {
            try
            {
                var wnd = IoC.Get<ProbeWindowViewModel>();
                wnd.DisplayName = ProbeRS.ProbeDeviceLink_ExecuteByPath_DeviceTelemetry;
                wnd.AddDevice(path);
                Caliburn.Micro.Execute.OnUIThread(() =>
                {
                    IoC.Get<IWindowManager>().ShowWindow(wnd);
                });
            }
            catch (Exception e)
            {
                IoC.Get<IWindowManager>().ShowError(ProbeRS.ProbeDeviceLink_ExecuteByPath_Error, ProbeRS.ProbeDeviceLink_ExecuteByPath_ErrorDescription, e);
            }
        }
    }
}
