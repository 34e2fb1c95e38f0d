/*
 * Exported through MEF as an IDeviceAppLink that opens a control window for devices whose Cid is
 * in a fixed list. CheckDevice decides whether the link applies to a device: the current user must
 * hold OpenRcuPermission, the Cid must be listed, and ImplementIfc must contain "RCU_C". Execute
 * maps the Cid to a window view model resolved from IoC, shows the window through the window
 * manager, and then starts the model's Init on a separate long-running task. Errors during
 * dispatch are shown in an error dialog instead of being rethrown.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using ElbeBex.Core;
using ElbeBex.DeviceBrowser;
using ElbeBex.View;
using Caliburn.Micro;

namespace ElbeBex.Rcu
{
    /// <summary>
    /// The Shared creation policy gives every importer of IDeviceAppLink the same instance, so this
    /// constructor runs once per container.
    /// </summary>
    [Export(typeof(IDeviceAppLink))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ControlCenterDeviceLink : IDeviceAppLink
    {
        private readonly IWindowManager _windowManager;
        private readonly IAuthService _authService;
        private const int MarkerCid = 322;
        private const int MarkerV2Cid = 323;
        private const int DMECid = 272;
        private const int DME2Cid = 352;
        private const int LOCCid = 288;
        private const int FFMCid = 336;
        private const int GLIDECid = 304;
        private const int VORCid = 400;

        /// <summary>
        /// CheckDevice uses this list to filter devices. A Cid that gets a case in Execute also has
        /// to be added here, or CheckDevice rejects the device before Execute can be reached.
        /// </summary>
        private readonly int[] _implementedDeviceCid = { MarkerCid, DMECid, DME2Cid, LOCCid, FFMCid, GLIDECid, MarkerV2Cid, VORCid };

        [ImportingConstructor]
        public ControlCenterDeviceLink(IWindowManager windowManager, IAuthService authService)
        {
            ImageResourceLoader.EnsureImageLoaded();
            _windowManager = windowManager;
            _authService = authService;
            ImageResourceLoader.EnsureImageLoaded();
            Title = RS.ControlCenterDeviceLink_ControlCenterDeviceLink_Title;
            // The icon is read from Application.Current.Resources, so the WPF application must
            // already exist when the container creates this part.
            Icon = Application.Current.Resources["appbar_medical_pulse1"];
            // int.MinValue is the lowest possible OrderNumber, so no other link can have a lower
            // one.
            OrderNumber = int.MinValue;
            Description = RS.ControlCenterDeviceLink_ControlCenterDeviceLink_Description;
        }

        /// <summary>
        /// Group has no setter and is not assigned in the constructor, so it keeps the default
        /// value of DeviceAppGroup.
        /// </summary>
        public DeviceAppGroup Group { get; }

        public object Icon { get; private set; }
        public string Title { get; private set; }

        public string Description { get; private set; }

        public int OrderNumber { get; private set; }

        /// <summary>
        /// A Cid that matches no case falls through the switch silently, with no window and no
        /// error.
        /// </summary>
        public void Execute(UrbNet.DeviceInfo info)
        {
            try
            {
                switch (info.Cid)
                {
                    // Both marker Cids open a MarkerWindowViewModel and follow the same
                    // show-then-Init path.
                    case MarkerV2Cid:
                        var markerV2Vm = IoC.Get<MarkerWindowViewModel>();
                        _windowManager.ShowWindow(markerV2Vm);
                        // The window is shown first so it is visible while Init runs. The task is
                        // not awaited, so Execute returns right away.
                        System.Threading.Tasks.Task.Factory.StartNew(() => markerV2Vm.Init(info), System.Threading.Tasks.TaskCreationOptions.LongRunning);
                        break;
                    case MarkerCid:
                        var markerVm = IoC.Get<MarkerWindowViewModel>();
                        _windowManager.ShowWindow(markerVm);
                        System.Threading.Tasks.Task.Factory.StartNew(() => markerVm.Init(info), System.Threading.Tasks.TaskCreationOptions.LongRunning);
                        break;
                    case DMECid:
                        var dmeWindowViewModel = IoC.Get<DmeWindowViewModel>();
                        _windowManager.ShowWindow(dmeWindowViewModel);
                        System.Threading.Tasks.Task.Factory.StartNew(() => dmeWindowViewModel.Init(info), System.Threading.Tasks.TaskCreationOptions.LongRunning);
                        break;
                    case DME2Cid:
                        var dmeWindowViewModel2 = IoC.Get<DME2WindowViewModel>();
                        _windowManager.ShowWindow(dmeWindowViewModel2);
                        System.Threading.Tasks.Task.Factory.StartNew(() => dmeWindowViewModel2.Init(info), System.Threading.Tasks.TaskCreationOptions.LongRunning);
                        break;
                    case LOCCid:
                        var locWindowViewModel = IoC.Get<LocWindowViewModel>();
                        _windowManager.ShowWindow(locWindowViewModel);
                        System.Threading.Tasks.Task.Factory.StartNew(() => locWindowViewModel.Init(info), System.Threading.Tasks.TaskCreationOptions.LongRunning);
                        break;
                    case FFMCid:
                        var ffmWindowViewModel = IoC.Get<FfmWindowViewModel>();
                        _windowManager.ShowWindow(ffmWindowViewModel);
                        System.Threading.Tasks.Task.Factory.StartNew(() => ffmWindowViewModel.Init(info), System.Threading.Tasks.TaskCreationOptions.LongRunning);
                        break;
                    case GLIDECid:
                        var glideWindowViewModel = IoC.Get<GlideWindowViewModel>();
                        _windowManager.ShowWindow(glideWindowViewModel);
                        System.Threading.Tasks.Task.Factory.StartNew(() => glideWindowViewModel.Init(info), System.Threading.Tasks.TaskCreationOptions.LongRunning);
                        break;
                    case VORCid:
                        var vorWindowViewModel = IoC.Get<VorWindowViewModel>();
                        _windowManager.ShowWindow(vorWindowViewModel);
                        System.Threading.Tasks.Task.Factory.StartNew(() => vorWindowViewModel.Init(info), System.Threading.Tasks.TaskCreationOptions.LongRunning);
                        break;
                }
            }
            catch (Exception ex)
            {
                // The catch covers resolving the view model, showing the window and starting the
                // task. Exceptions thrown inside Init are raised on its task, not here.
                _windowManager.ShowError("Ошибка", "Произошла ошибка при запуске центра управления", ex);
            }
        }

        /// <summary>
        /// Always returns true, so CheckDevice does all the filtering.
        /// </summary>
        public bool CanExecute(UrbNet.DeviceInfo deviceInfo)
        {
            return true;
        }

        /// <summary>
        /// &amp;&amp; short-circuits: the permission check runs first, and the Cid and interface
        /// checks run only for a permitted user.
        /// </summary>
        public bool CheckDevice(UrbNet.DeviceInfo deviceInfo)
        {
            return
                _authService.Accept("OpenRcuPermission") &&
                _implementedDeviceCid.Contains(deviceInfo.Cid) &&
                deviceInfo.ImplementIfc.Contains("RCU_C");
        }
    }
}
