/*
 * Offers a diagnostics window as an app link for devices on the network, exported through MEF so
 * the device browser can list it. The constructor takes the network service from the host's IoC
 * and sets the title, icon and order shown for the link. CheckDevice and CanExecute decide whether
 * a device qualifies: it must resolve in the network map, its vendor must have an entry in the
 * diagnostics library, private entries need an extra permission, and its card must yield at least
 * one diagnostics symbol. Execute starts a long-running task that runs ExecuteByPath, which
 * gathers the symbols on the UI thread, shows the window, then initialises it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using Tormeno.Net;
using Tormeno.Net.Desc.DSL.Symbol;
using Tormeno.Net.Service.Diag;
using Tormeno.Net.Service.Diag.Model;
using Net.Services;
using ElbeBex.Core;
using ElbeBex.DeviceBrowser;
using ElbeBex.UrbNet;
using ElbeBex.View;
using DeviceInfo = ElbeBex.UrbNet.DeviceInfo;

namespace ElbeBex.Diag {
    /// <summary>
    /// Shared creation policy makes MEF hand out a single instance per container, so the fields
    /// below are shared by every caller.
    /// </summary>
    [Export(typeof(IDeviceAppLink))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class DiagDeviceLink : IDeviceAppLink {
        private readonly IWindowManager _windowManager;
        private readonly IAuthService _auth;
        private readonly IUddbNetService _netService;

        [ImportingConstructor]
        public DiagDeviceLink(IWindowManager windowManager, IAuthService auth, CompositionContainer container,
            IUrbHost host) {
            if (windowManager == null) throw new ArgumentNullException(nameof(windowManager));
            if (auth == null) throw new ArgumentNullException(nameof(auth));
            if (container == null) throw new ArgumentNullException(nameof(container));
            if (host == null) throw new ArgumentNullException(nameof(host));
            if (host == null) throw new ArgumentNullException(nameof(host));

            ResourceLoader.EnsureResourcesLoaded();

            _windowManager = windowManager;
            _auth = auth;
            // The service is resolved once, at construction, so it must already be registered in
            // the host's IoC when MEF builds this part.
            _netService = host.IoC.Resolve<IUddbNetService>();
            Title = DiagRS.DiagDeviceLink_DiagDeviceLink_DisplayName;
            Icon = Application.Current.Resources["medical-bag"];
            OrderNumber = 0;
        }

        private async void RunDebug() {
            while (true) {
                var device = _netService.Net.Map.AllDevice.ToArray()
                    .FirstOrDefault(a => a.Card.CID == 416 && a.Card.VID == 1);
                if (device != null) {
                    await Task.Factory.StartNew(() => { ExecuteByPath(device.VirtualPath.ToString()); },
                        TaskCreationOptions.LongRunning);
                    return;
                }

                await Task.Delay(1000);
            }
        }

        #region Implementation of IDeviceAppLink

        public DeviceAppGroup Group { get; }
        public object Icon { get; }
        public string Title { get; }
        public string Description { get; }
        public int OrderNumber { get; }

        /// <summary>
        /// Checks run cheapest first: the general permission, then the map lookup, then the vendor
        /// entry, and only then the symbol search.
        /// </summary>
        public bool CheckDevice(DeviceInfo deviceInfo) {
            if (!_auth.Accept("OpenDiagPermission")) return false;
            var device = _netService.Net.Map.getDevice(new NetPath(deviceInfo.VirtualPath));
            if (device == null) return false;
            var diagDevice = _netService.DiagLibrary.getDevice(device.Card.VID);
            if (diagDevice == null) return false;
            // A private vendor entry needs OpenPrivateDiagPermission on top of OpenDiagPermission.
            if (diagDevice.Private && !_auth.Accept("OpenPrivateDiagPermission")) return false;

            // True only when at least one diagnostics symbol is found for the device's card; an
            // empty list hides the link.
            return _netService.SymbolLibrary.findAllDiagnosticsSymbol(device.Card).Any();
        }

        public bool CanExecute(DeviceInfo deviceInfo) {
            // The vendor check uses the Vid carried in DeviceInfo, so it runs before the device is
            // looked up in the map.
            var diagDevice = _netService.DiagLibrary.getDevice(deviceInfo.Vid);
            if (diagDevice == null) return false;
            if (diagDevice.Private && !_auth.Accept("OpenPrivateDiagPermission")) return false;
            var device = _netService.Net.Map.getDevice(new NetPath(deviceInfo.VirtualPath));
            if (device == null) return false;

            return _netService.SymbolLibrary.findAllDiagnosticsSymbol(device.Card).Any();
        }

        /// <summary>
        /// Without permission the call returns silently; otherwise the long-running task keeps the
        /// caller's thread free while ExecuteByPath does the work.
        /// </summary>
        public void Execute(DeviceInfo info) {
            if (!_auth.Accept("OpenDiagPermission")) return;

            Task.Factory.StartNew(() => { ExecuteByPath(info.VirtualPath); }, TaskCreationOptions.LongRunning);
        }

        #endregion

        public void ExecuteByPath(string path) {
            try {
                var wnd = IoC.Get<DiagWindowViewModel>();
                wnd.DisplayName = DiagRS.DiagWindowViewModel_Link_DisplayName;
                // Declared outside the lambda so the UI-thread block can hand the symbol list back
                // to this thread.
                List<KeyValuePair<eWellKnownAliases, iSymbol>> symbols = null;
                // The map lookup, the symbol search and ShowWindow all run on the UI thread;
                // OnUIThread waits for the block, so symbols is assigned before the check below
                // it.
                Caliburn.Micro.Execute.OnUIThread(() => {
                    var device = _netService.Net.Map.getDevice(new NetPath(path));
                    symbols = _netService.SymbolLibrary.findAllDiagnosticsSymbol(device.Card);
                    if (!symbols.Any()) return;
                    _windowManager.ShowWindow(wnd);
                });
                // With no symbols the window is never shown and Init is skipped.
                if (!symbols.Any()) return;
                // Init runs on the background task thread, after the window has been shown.
                wnd.Init(symbols, path);
            } catch (Exception er) {
                // Any exception from the try block is shown in an error dialog instead of escaping
                // the task.
                IoC.Get<IWindowManager>().ShowError(DiagRS.Diag_Error, DiagRS.Diag_DiagRunError, er);
            }
        }
    }
}
