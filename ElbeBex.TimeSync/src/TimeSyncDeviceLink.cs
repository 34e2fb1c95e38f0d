/*
 * Exports a device-browser entry, shared as a single instance, that offers clock synchronization
 * for devices whose interface list contains RTC, and only to users granted the matching
 * permission. The constructor fills the title, description and icon from resources. Execute opens
 * a new SyncTimeWindowViewModel window and starts its Init on a task.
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
using ElbeBex.View;

namespace ElbeBex.TimeSync {
    [Export(typeof(IDeviceAppLink))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class TimeSyncDeviceLink:IDeviceAppLink {
        public DeviceAppGroup Group { get; } = DeviceAppGroup.Options;

        [ImportingConstructor]
        public TimeSyncDeviceLink(IWindowManager windowManager,IAuthService userManager) {
            ImageResourceLoader.EnsureImageLoaded();
            _windowManager = windowManager;
            _userManager = userManager;
            Title = RS.TimeSyncDeviceLink_TimeSyncDeviceLink_Title;
            Description = RS.TimeSyncDeviceLink_TimeSyncDeviceLink_;
            Icon = Application.Current.Resources["appbar_clock"];
        }

        public object Icon {
            get; private set;
        }

        public string Title {
            get; private set;
        }

        public string Description {
            get; private set;
        }

        public int OrderNumber {
            get; private set;
        }

        public async void Execute(DeviceInfo info) {
            try {
                var wnd = IoC.Get<SyncTimeWindowViewModel>();
                _windowManager.ShowWindow(wnd);
                // Init is async void, so this task finishes once Init reaches its first await;
                // Init handles its own exceptions, so they do not reach this catch.
                await Task.Factory.StartNew(() => wnd.Init(info));
            } catch(Exception e) {
                _windowManager.ShowError("Ошибка", "Произошла ошибка при запуске задачи", e);
            }
        }

        public bool CanExecute(DeviceInfo deviceInfo) {
            return true;
        }

        public bool CheckDevice(DeviceInfo deviceInfo) {
            // Both conditions must hold; the permission name matches
            // OpenTimeSyncEditorPermission.ID.
            return deviceInfo.ImplementIfc.Contains(@"RTC") && _userManager.Accept(@"OpenTimeSyncEditorPermission");
        }

        private readonly IWindowManager _windowManager;
        private readonly IAuthService _userManager;
    }
}
