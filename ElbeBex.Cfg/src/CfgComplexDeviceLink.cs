/*
 * Registers a device-browser entry, through MEF as one shared instance, that opens the
 * configuration editor window for a device. The constructor merges the module's icon resources
 * before it looks up the "appbar_cogs" icon. CheckDevice offers the entry only when the user holds
 * OpenCfgEditorPermission and the device lists the "CFG" interface.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using ElbeBex.Core;
using ElbeBex.DeviceBrowser;
using ElbeBex.UrbNet;

namespace ElbeBex.Cfg
{
    #region Window

    [Export(typeof (IDeviceAppLink))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class CfgComplexDeviceLink : IDeviceAppLink
    {
        private readonly IWindowManager _windowManager;
        private readonly IAuthService _authService;

        [ImportingConstructor]
        public CfgComplexDeviceLink(IWindowManager windowManager, IAuthService authService)
        {
            // Must run before the icon lookup below, because it merges the dictionary holding that
            // icon into the application resources on first use.
            ImageResourceLoader.EnsureImageLoaded();
            _windowManager = windowManager;
            _authService = authService;

            Title = RS.CfgComplexDeviceLink_CfgComplexDeviceLink_Title;
            Description = RS.CfgComplexDeviceLink_CfgComplexDeviceLink_Desc;
            Icon = Application.Current.Resources["appbar_cogs"];
        }

        /// <summary>
        /// Has no initializer, so it keeps the default value of DeviceAppGroup.
        /// </summary>
        public DeviceAppGroup Group { get; }

        public object Icon { get; private set; }

        public string Title { get; private set; }

        public string Description { get; private set; }

        public int OrderNumber { get; private set; }

        public void Execute(DeviceInfo info)
        {
            CfgComplexWindowViewModel vm = IoC.Get<CfgComplexWindowViewModel>();
            _windowManager.ShowWindow(vm);
            // The window is shown first and the device is opened on a long-running background
            // task, so the device lookup does not block the UI thread.
            Task.Factory.StartNew(() => vm.OpenDevice(info), TaskCreationOptions.LongRunning);
        }

        public bool CanExecute(DeviceInfo deviceInfo)
        {
            return true;
        }

        public bool CheckDevice(DeviceInfo deviceInfo)
        {
            return _authService.Accept(OpenCfgEditorPermission.ID) &&
                deviceInfo.ImplementIfc.Contains("CFG");
        }
    }
    #endregion
}
