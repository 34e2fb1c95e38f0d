/*
 * Widget with one button that opens a device-picker dialog limited to Gspn1 devices. It connects
 * to the chosen device and raises a GeneratorSelectedEvent carrying the generator and the device's
 * display name. The IUddbNetService resolved from the host supplies the Vid and Cid values used as
 * the filter.
 */
namespace ElbeBex.Mds
{
    using Caliburn.Micro;
    using Net.Services;
    using Net.Services.Gspn1.Cuba;
    using System;
    using WindowManagerHelper = ElbeBex.DeviceBrowser.WindowManagerHelper;

    public class GeneratorSelectionViewModel : WidgetViewModel
    {
        public GeneratorSelectionViewModel(IUrbHost host)
        {
            _host = host;
            _urb = _host.IoC.Resolve<IUddbNetService>();

            DisplayName = "Выбор генератора";
            Width = 3;

            var openBtnVm = new SwitchButtonViewModel { DisplayName = "Карта устройств" };
            openBtnVm.Button.DisplayName = "Открыть";
            openBtnVm.Button.OnClick.Subscribe(_ => OpenDevice());
            ActivateItem(openBtnVm);
        }

        /// <summary>
        /// async void, because it runs from a button click. An exception from GetGspn1 is
        /// caught and logged here.
        /// </summary>
        private async void OpenDevice()
        {
            try
            {
                // The filter calls GetGspn1DeviceVid and GetGspn1DeviceCid for each candidate; a
                // device is listed only if both values match.
                var device = WindowManagerHelper.ShowOpenDeviceDialog(IoC.Get<IWindowManager>(), "Выберете генератор",
                                a => a.Vid == Gspn1Helper.GetGspn1DeviceVid(_urb) && a.Cid == Gspn1Helper.GetGspn1DeviceCid(_urb));
                // When the dialog returns no device, the method ends here without raising any
                // event.
                if (device == null) return;

                var gen = await Gspn1Helper.GetGspn1(_host, device.VirtualPath);
                // The try block also covers the dialog and the filter calls, so their exceptions
                // are logged as well instead of escaping the async void.
                Buble(new GeneratorSelectedEvent(gen, device.DisplayName));
            }
            catch (Exception ex)
            {
                NLog.LogManager.GetCurrentClassLogger().Error(ex);
            }
        }

        #region fields

        private readonly IUrbHost _host;
        private readonly IUddbNetService _urb;

        #endregion fields
    }
}
