/*
 * Adds the bootloader tool to the device browser as a shared MEF export. Execute opens a new
 * BootWindowViewModel window and hands the chosen device to it on a worker task, showing any
 * exception as an error dialog. CheckDevice offers the entry only for a device with a BOOT or
 * BOOTY interface and only when the bootloader permission is granted, while CanExecute always
 * agrees.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics.Contracts;
using System.Windows;
using Caliburn.Micro;
using ElbeBex.Boot.Images;
using ElbeBex.Core;
using ElbeBex.DeviceBrowser;
using ElbeBex.UrbNet;
using ElbeBex.View;
using RS = ElbeBex.Boot.RS;

namespace ElbeBex.Boot
{
    [Export(typeof(IDeviceAppLink))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class BootloaderDeviceLink : IDeviceAppLink
    {
        private readonly IWindowManager _windowManager;
        private readonly IAuthService _userManager;

        public DeviceAppGroup Group { get; } = DeviceAppGroup.Devices;

        [ImportingConstructor]
        public BootloaderDeviceLink(IWindowManager windowManager, IAuthService userManager)
        {
            // Runs before the application resource lookup for the icon below.
            ImageResourceLoader.EnsureImageLoaded();
            _windowManager = windowManager;
            _userManager = userManager;
            Title = RS.BootloaderDeviceLink_BootloaderDeviceLink_DisplayName;
            Icon = Application.Current.Resources["micro-sd"];
            Description = RS.BootloaderDeviceLink_BootloaderDeviceLink_Desc;
        }
        public string AccentColor { get; set; }
        public object Icon { get; private set; }
        public string Title { get; private set; }
        public string Description { get; private set; }
        public int OrderNumber { get; private set; }

        public async void Execute(DeviceInfo info)
        {
            try
            {
                var wnd = IoC.Get<BootWindowViewModel>();
                _windowManager.ShowWindow(wnd);
                // Awaiting the task lets an exception from AddDevice on the worker reach the catch
                // below.
                await System.Threading.Tasks.Task.Factory.StartNew(() => wnd.AddDevice(info));
            }
            catch (Exception ex)
            {
                _windowManager.ShowError(RS.BootloaderDeviceLink_Execute_Caption, RS.BootloaderDeviceLink_Execute_Message, ex);
            }
        }


        /// <summary>
        /// Указывает, может ли процесс быть выполнен.
        /// </summary>
        /// <param name="deviceInfo">Информация об устройстве.</param>
        /// <returns>Если все в порядке то <c>true</c>.</returns>
        public bool CanExecute(DeviceInfo deviceInfo)
        {
            return true;
        }

        public bool CheckDevice(DeviceInfo deviceInfo)
        {
            return BootWindowViewModel.CheckDeviceCompatibility(deviceInfo)
                   && _userManager.Accept("BootloaderPermission");
        }
    }
}
