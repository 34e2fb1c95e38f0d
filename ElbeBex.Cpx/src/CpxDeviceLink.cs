/*
 * Registers the CPX editor as a device application entry, exported as a shared MEF part with a
 * title, description and icon taken from resources. CheckDevice offers it only for devices whose
 * ImplementIfc contains "CPX" and only when the user holds OpenCpxEditorPermission. Execute shows
 * a new ComplexWindowViewModel and starts its Init with the device info.
 */
namespace ElbeBex.Cpx
{
    using System;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Xml.Serialization;

    using Caliburn.Micro;

    using ElbeBex.Core;
    using ElbeBex.DeviceBrowser;
    using ElbeBex.UrbNet;
    using ElbeBex.View;

    using NLog;

    [Export(typeof (IDeviceAppLink))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class CpxDeviceLink : IDeviceAppLink
    {
        private readonly IWindowManager _windowManager;
        private readonly IAuthService _userManager;
        public DeviceAppGroup Group { get; } = DeviceAppGroup.UrbEditors;

        [ImportingConstructor]
        public CpxDeviceLink(IWindowManager windowManager, IAuthService userManager)
        {
            ImageResourceLoader.EnsureImageLoaded();
            this._windowManager = windowManager;
            this._userManager = userManager;
            this.Title = RS.CpxDeviceLink_CpxDeviceLink_Title;
            this.Description = RS.CpxDeviceLink_CpxDeviceLink_Desc;
            this.Icon = Application.Current.Resources["server"];
        }

        public object Icon { get; private set; }
        public string Title { get; private set; }
        public string Description { get; private set; }
        /// <summary>
        /// Nothing in this class sets it, so it stays 0.
        /// </summary>
        public int OrderNumber { get; private set; }

        public  async void Execute(DeviceInfo info)
        {
            try
            {
                var wnd = IoC.Get<ComplexWindowViewModel>();
                this._windowManager.ShowWindow(wnd);
                // Init is async void, so this task finishes when Init reaches its first incomplete
                // await; Init handles its own failures, and the catch below doesn't see them.
                await Task.Factory.StartNew(() => wnd.Init(info));
            }
            catch (Exception ex)
            {
                WindowsManagerExtentions.ShowError(this._windowManager, RS.CpxDeviceLink_Execute_Cap, RS.CpxDeviceLink_Execute_Msg, ex);
            }
            
        }

        public bool CanExecute(DeviceInfo deviceInfo)
        {
            // Always true; the device and permission filtering is done in CheckDevice.
            return true;
        }


        public bool CheckDevice(DeviceInfo deviceInfo)
        {
            return deviceInfo.ImplementIfc.Contains("CPX") && this._userManager.Accept(OpenCpxEditorPermission.ID);
        }
    }
}
