/*
 * Offers the infra configuration window as a device-browser action for hardware devices. The
 * constructor registers InfraDriverFactory with UrbNetService and takes the title and icon from
 * resources. CheckDevice decides which devices get the action. Execute opens a new
 * InfraWindowViewModel window and passes it the DeviceInfo, which starts the device read in the
 * background.
 */
namespace ElbeBex.Infra
{
    using System;
    using System.Linq;
    using System.Windows;
    using Caliburn.Micro;

    using ElbeBex.Core;
    using ElbeBex.DeviceBrowser;
    using ElbeBex.UrbNet;
    using ElbeBex.View;

    using Application = System.Windows.Application;
    using Properties = ElbeBex.View.Properties.Resources;
    using ImportingConstructorAttribute = System.ComponentModel.Composition.ImportingConstructorAttribute;
    using ExportAttribute = System.ComponentModel.Composition.ExportAttribute;
    using PartCreationPolicyAttribute = System.ComponentModel.Composition.PartCreationPolicyAttribute;
    using CreationPolicy = System.ComponentModel.Composition.CreationPolicy;

    /// <summary>
    /// Класс InfraDeviceLink предоставляет свойства, а также назначает заголовок и значок.
    /// </summary>
    [Export(typeof(IDeviceAppLink))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class InfraDeviceLink : IDeviceAppLink
    {
        private readonly IWindowManager _windowManager;
        private readonly IAuthService _userManager;

        /// <summary>
        /// Gets the group of device.
        /// </summary>
        public DeviceAppGroup Group { get; } = DeviceAppGroup.Hardware;

        /// <summary>
        /// Gets or sets the icon.
        /// </summary>
        public object Icon { get; private set; }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        public string Title { get; private set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Gets or sets the order number.
        /// </summary>
        public int OrderNumber { get; private set; }

        #region Constructors

        /// <summary>
        /// Registers the factory whose ServiceType is IInfraDriver, the type that
        /// CreateAndInitInfra later requests for the view model. This runs before any Execute call
        /// can create a window.
        /// </summary>
        [ImportingConstructor]
        public InfraDeviceLink(IWindowManager windowManager, IAuthService userManager)
        {
            UrbNetService.Instance.RegisterService(new InfraDriverFactory());
            ImageResourceLoader.EnsureImageLoaded();
            _windowManager = windowManager;
            _userManager = userManager;
            Title = Properties.InfraDeviceLink_InfraDeviceLink_Title;
            Icon = Application.Current.Resources["appbar_edit_box"];
        }

        #endregion

        /// <summary>
        /// async void: the window is shown first, then Init runs on a pool thread. The catch covers
        /// resolving and showing the window and any synchronous throw from Init. Failures inside
        /// InitAsync are shown by the view model itself.
        /// </summary>
        public async void Execute(DeviceInfo info)
        {
            try
            {
                var wnd = IoC.Get<InfraWindowViewModel>();
                _windowManager.ShowWindow(wnd);
                await System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    wnd.Init(info);
                });
            }
            catch (Exception e)
            {
                _windowManager.ShowError(Properties.InfraDeviceLink_Execute_Cap, Properties.InfraDeviceLink_Execute_Mes, e);
            }
        }

        public bool CanExecute(DeviceInfo deviceInfo)
        {
            return true;
        }

        /// <summary>
        /// The action appears only when the device's ImplementIfc contains "INFRA" and the current
        /// user is granted OpenInfraPermission.
        /// </summary>
        public bool CheckDevice(DeviceInfo deviceInfo)
        {
            return deviceInfo.ImplementIfc.Contains("INFRA") && _userManager.Accept(OpenInfraPermission.ID);
        }
    }
}
