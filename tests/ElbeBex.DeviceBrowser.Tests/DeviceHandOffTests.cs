/*
 * Checks how the device browser passes a chosen device on: DeviceInfoViewModel forwards a
 * selection to its panels, and the picker helpers return a device only when the dialog is
 * confirmed. Panel writes each Update call into a shared list so the order can be checked. Device
 * wraps a DeviceInfo under its own display name. Dialog and Windows replace the picker dialog and
 * the window manager, and IoC.GetInstance is pointed at them before the picker is called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using ElbeBex.DeviceBrowser;
using ElbeBex.UrbNet;
using Xunit;

namespace ElbeBex.DeviceBrowser.Tests
{
    /// <summary>
    /// The browser hands the chosen device on: to the info panels when a device is selected, and to
    /// a tool through the device picker dialog.
    /// </summary>
    public class DeviceHandOffTests
    {
        [Fact]
        public void Selection_reaches_every_panel_in_order_and_clearing_it_clears_them()
        {
            var calls = new List<string>();
            // The panels are given out of order (5, then -1). The expected calls below show that
            // the panel with the lower OrderNumber is updated first.
            var info = new DeviceInfoViewModel(new[] { new Panel(5, "apps", calls), new Panel(-1, "common", calls) });
            var device = new Device(new DeviceInfo("RCU"), "Rack 1 / RCU");

            info.Update(device);
            Assert.Equal("Rack 1 / RCU", info.DisplayName);
            info.Update(null);

            // Each Update reaches both panels, "common" (-1) before "apps" (5). A null selection
            // is also passed through, and Panel.Update records it as "null".
            Assert.Equal(new[] { "common:RCU", "apps:RCU", "common:null", "apps:null" }, calls);
            Assert.Null(info.DisplayName);
        }

        [Fact]
        public void Picker_returns_the_chosen_device_only_when_the_dialog_is_confirmed()
        {
            var chosen = new DeviceInfo("LOC");
            var dialog = new Dialog { SelectedDevice = chosen };
            var windows = new Windows();
            // Any request for INetMapDialog gets the Dialog instance. Every other type gets the
            // Windows instance, so the picker shows its dialog through this window manager.
            IoC.GetInstance = (type, key) => type == typeof(INetMapDialog) ? dialog : (object)windows;
            Func<DeviceInfo, bool> filter = a => true;

            // ShowDialog returns this value, so true means the dialog was confirmed.
            windows.Answer = true;
            Assert.Same(chosen, windows.ShowOpenDeviceDialog("Pick", filter));
            Assert.Equal("Pick", dialog.DisplayName);
            // SetFilter stores the filter as given, so the same delegate instance must come back.
            Assert.Same(filter, dialog.Filter);
            Assert.Same(dialog, windows.Shown);

            windows.Answer = false;
            Assert.Null(windows.ShowOpenDeviceDialog("Pick"));
            // A null answer, like false, means nothing was chosen. The multiple-selection picker
            // must still set CanSelectMultiple on the dialog.
            windows.Answer = null;
            Assert.Null(windows.ShowOpenMultipleDeviceDialog("Pick"));
            Assert.True(dialog.CanSelectMultiple);
        }

        private sealed class Panel : IDeviceInfoPanel
        {
            private readonly string _name;
            private readonly List<string> _calls;

            public Panel(int order, string name, List<string> calls)
            {
                OrderNumber = order;
                _name = name;
                _calls = calls;
            }

            public string DisplayName { get; set; }
            public int OrderNumber { get; }
            /// <summary>
            /// Records "name:device" using the device's DisplayName, or "name:null" when no device
            /// is passed.
            /// </summary>
            public void Update(DeviceInfo device) => _calls.Add(_name + ":" + (device?.DisplayName ?? "null"));
            public void Activate() { }
            public void Deactivate() { }
        }

        private sealed class Device : PropertyChangedBase, IDeviceViewModel
        {
            public Device(DeviceInfo info, string displayName)
            {
                Info = info;
                DisplayName = displayName;
            }

            public DeviceInfo Info { get; }
            public string VirtualPath => Info.VirtualPath;
            public string DisplayName { get; set; }
            public IEnumerable GetChildren() => null;
            public void ActivateItem(object item) { }
            public void DeactivateItem(object item, bool close) { }
            public event EventHandler<ActivationProcessedEventArgs> ActivationProcessed;
        }

        private sealed class Dialog : INetMapDialog
        {
            public string DisplayName { get; set; }
            public bool CanSelectMultiple { get; set; }
            public DeviceInfo SelectedDevice { get; set; }
            /// <summary>
            /// Always a one-item sequence holding SelectedDevice.
            /// </summary>
            public IEnumerable<DeviceInfo> SelectedDevices => new[] { SelectedDevice };
            public Func<DeviceInfo, bool> Filter { get; private set; }
            public void SetFilter(Func<DeviceInfo, bool> filter) => Filter = filter;
        }

        private sealed class Windows : IWindowManager
        {
            public bool? Answer { get; set; }
            public object Shown { get; private set; }

            /// <summary>
            /// Remembers which model was shown, then returns the preset Answer.
            /// </summary>
            public bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null)
            {
                Shown = rootModel;
                return Answer;
            }

            public void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null) { }
        }
    }
}
