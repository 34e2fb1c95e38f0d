/*
 * Extension methods that open the device selection dialog resolved from IoC. They set its title
 * and filter and show it modally through the window manager taken from IoC. The selection is
 * returned only when ShowDialog yields true. A false or null result, such as closing the window,
 * gives null.
 */
using System;
using Caliburn.Micro;
using ElbeBex.UrbNet;

namespace ElbeBex.DeviceBrowser
{
	public static class WindowManagerHelper
	{
		public static System.Collections.Generic.IEnumerable<DeviceInfo> ShowOpenMultipleDeviceDialog(this IWindowManager src, string title, Func<DeviceInfo, bool> filter = null)
		{
			var vm = IoC.Get<INetMapDialog>();
			vm.DisplayName = title;
			vm.SetFilter(filter);
			// Only the multiple-device variant turns on multi-selection and reads SelectedDevices.
			// The single variant reads SelectedDevice.
			vm.CanSelectMultiple = true;

			var dialogResult = IoC.Get<IWindowManager>().ShowDialog(vm);
			if (dialogResult == true)
				return vm.SelectedDevices;

			return null;
		}

		public static DeviceInfo ShowOpenDeviceDialog(this IWindowManager src, string title, Func<DeviceInfo, bool> filter = null)
		{
			var vm = IoC.Get<INetMapDialog>();
			vm.DisplayName = title;
			vm.SetFilter(filter);

			var dialogResult = IoC.Get<IWindowManager>().ShowDialog(vm);
			if (dialogResult == true)
				return vm.SelectedDevice;

			return null;
		}
	}
}
