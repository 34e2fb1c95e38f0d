/*
 * Hosts every exported device info panel, sorted by OrderNumber ascending, and keeps them all
 * active together. For example, panels numbered 3, 1 and 2 end up in the order 1, 2, 3. Update,
 * Activate and Deactivate are passed on to each panel in that order.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Caliburn.Micro;
using ElbeBex.Core;
using ElbeBex.Core.Extentions;

namespace ElbeBex.DeviceBrowser
{
	[Export]
	public class DeviceInfoViewModel : Conductor<IDeviceInfoPanel>.Collection.AllActive
	{
		[ImportingConstructor]
		public DeviceInfoViewModel([ImportMany]IEnumerable<IDeviceInfoPanel> panels )
		{
			var list = new List<IDeviceInfoPanel>(panels);
			list.Sort((x, y) => x.OrderNumber - y.OrderNumber);
			Items.AddRange(list);
		}

		public void Update(IDeviceViewModel device)
		{
			Items.ForEach(a => a.Update(device?.Info));
			// The title is cleared both when no device is given and when the device has no Info,
			// and each panel then receives null.
			DisplayName = device?.Info == null ? null : device.DisplayName;
		}

		public void Activate()
		{
			Items.ForEach(a => a.Activate());
		}

		public void Deactivate()
		{
			Items.ForEach(a => a.Deactivate());
		}
	}
}
