/*
 * Adds a debug-tools entry to the device browser that opens a GUID editor window for a selected
 * device. The single shared instance reads its title, description and icon once, in the
 * constructor. Execute resolves a fresh GuidWindowViewModel, shows it and then runs its Init on a
 * pool thread, while CheckDevice hides the entry from users who lack the editor permission.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using ElbeBex.Core;
using ElbeBex.DeviceBrowser;
using ElbeBex.UrbNet;
using ElbeBex.View;

namespace ElbeBex.Guid
{

    /// <summary>
    /// Exported as one shared instance, so the constructor runs once per container rather than once
    /// per opened editor.
    /// </summary>
    [Export(typeof(IDeviceAppLink))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class GuidEditorDeviceLink : IDeviceAppLink
    {
        private readonly IWindowManager _windowManager;
        private readonly IAuthService _userManager;

        [ImportingConstructor]
        public GuidEditorDeviceLink(IWindowManager windowManager, IAuthService userManager)
        {
            // GuidDriverFactory is an exported INetServiceFactory: the start registers it once, with
            // the other exports, before any window calls GuidDriverFactoryHelper.GetGuid.
            ImageResourceLoader.EnsureImageLoaded();
            _windowManager = windowManager;
            _userManager = userManager;
            Title = RS.GuidEditorDeviceLink_GuidEditorDeviceLink_Title;
            Icon = Application.Current.Resources["barcode_scan"];
            Description = RS.GuidEditorDeviceLink_GuidEditorDeviceLink_Description;
        }

        public DeviceAppGroup Group { get; } = DeviceAppGroup.DebugTools;

        public object Icon { get; private set; }
        public string Title { get; private set; }
        public string Description { get; private set; }
        public int OrderNumber { get; private set; }

        /// <summary>
        /// Because this is async void, no caller can observe a failure, so any exception that
        /// reaches the catch is shown to the user through ShowError instead of being rethrown. The
        /// window is shown before Init starts, so it first appears in its not-loaded, busy state.
        /// </summary>
        public async void Execute(DeviceInfo info)
        {
            try
            {
                var wnd = IoC.Get<GuidWindowViewModel>();
                _windowManager.ShowWindow(wnd);
                await Task.Factory.StartNew(() => { return wnd.Init(info); });
            }
            catch (Exception exception)
            {
                _windowManager.ShowError(RS.GuidEditorDeviceLink_Execute_Caption,
                    RS.GuidEditorDeviceLink_Execute_Message, exception);
            }
        }

        public bool CanExecute(DeviceInfo deviceInfo)
        {
            // Every device is accepted here, so CheckDevice's permission test alone decides
            // whether the entry is offered.
            return true;
        }

        public bool CheckDevice(DeviceInfo deviceInfo)
        {
            return _userManager.Accept("OpenGuidEditorPermission");
        }
    }
}
