/*
 * Registers through MEF, as one shared instance, an entry that opens the Rdf window for supported
 * devices. CheckDevice accepts only devices whose Vid is 370 or 371. Execute opens a
 * RdfWindowViewModel for those same two values, showing the window before it awaits Init with the
 * device info.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using Caliburn.Micro;
using NLog;
using ElbeBex.Core;
using ElbeBex.DeviceBrowser;
using ElbeBex.UrbNet;
using ElbeBex.View;

namespace ElbeBex.Rdf
{
    [Export(typeof(IDeviceAppLink))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class RdfDeviceLink : IDeviceAppLink
    {
        private readonly IWindowManager _windowManager;
        private readonly IAuthService _authService;

        [ImportingConstructor]
        public RdfDeviceLink(
            IWindowManager windowManager,
            IAuthService authService,
            IEventAggregator eventAggregator)
        {
            // Runs before the icon is read from Application.Current.Resources below.
            ImageResourceLoader.EnsureImageLoaded();
            _windowManager = windowManager;
            _authService = authService;

            Title = RS.RdfDeviceLink_RdfDeviceLink_Title;
            Description = RS.RdfDeviceLink_RdfDeviceLink_Desc;

            // Int32.MinValue, the lowest value an order number can take.
            OrderNumber = Int32.MinValue;

            Icon = Application.Current.Resources["RdfDeviceLink"];
        }

        public DeviceAppGroup Group { get; }

        public object Icon { get; private set; }

        public string Title { get; private set; }

        public String Description { get; private set; }

        public Int32 OrderNumber { get; private set; }

        /// <summary>
        /// Nothing awaits this async void method, so every failure, including one from Init, is
        /// caught here and shown in an error dialog. Vids other than 370 and 371 do nothing.
        /// </summary>
        public async void Execute(DeviceInfo info)
        {
            try
            {
                switch (info.Vid)
                {
                    case 370:
                    {
                        var rdfwindow = IoC.Get<RdfWindowViewModel>();
                        _windowManager.ShowWindow(rdfwindow);
                        await rdfwindow.Init(info);
                    }
                        break;
                    case 371:
                    {
                        var rdfwindow = IoC.Get<RdfWindowViewModel>();
                        _windowManager.ShowWindow(rdfwindow);
                        await rdfwindow.Init(info);
                    }
                        break;
                }
            }
            catch (Exception e)
            {
                _windowManager.ShowError(RS.RdfDeviceLink_Execute_Cap, RS.RdfDeviceLink_Execute_Msg, e);
            }
        }

        public bool CanExecute(DeviceInfo deviceInfo)
        {
            // Always true; devices are filtered by CheckDevice instead.
            return true;
        }

        public bool CheckDevice(DeviceInfo deviceInfo)
        {
            switch (deviceInfo.Vid)
            {
                case 370:
                    return true;
                case 371:
                    return true;
            }

            return false;
        }
    }
}
