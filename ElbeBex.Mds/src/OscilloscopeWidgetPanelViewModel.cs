/*
 * Hosts the oscilloscope tab. It starts with a device browser, and on a VisaDeviceSelectedEvent it
 * opens a TektronixDriver for that resource. It then adds a chart widget and a data widget that
 * share the driver. _openResources holds the name of each resource that is open or being opened.
 */
using System;
using ElbeBex.View;
using System.Collections.Generic;
using System.Threading;
using ElbeBex.Mds.Drivers;
using System.Threading.Tasks;

namespace ElbeBex.Mds
{
	public class OscilloscopeWidgetPanelViewModel : WidgetsPanelViewModel, IEventHanlde<VisaDeviceSelectedEvent>
	{
		/// <summary>
		/// One token shared by every driver this panel creates.
		/// </summary>
		readonly CancellationTokenSource _cancel = new CancellationTokenSource();
		/// <summary>
		/// Guarded by its own lock, because the handler adds names while the background task may
		/// remove them.
		/// </summary>
		readonly HashSet<string> _openResources = new HashSet<string>();

		public OscilloscopeWidgetPanelViewModel()
		{
			IconName = "chart_bar";
			DisplayName = "Осциллограф";

			ActivateItem(new VisaDeviceBrowserViewModel());
		}

		public void Hanlde(VisaDeviceSelectedEvent message)
		{
			// Add returns false for a name already present, so selecting an already open device
			// does nothing.
			lock (_openResources)
				if (!_openResources.Add(message.Info.ResourceName))
					return;

			var driver = new TektronixDriver(_cancel.Token);
			Task.Factory.StartNew(async () =>
			{
				try
				{
					await driver.Open(message.Info, null);
					// Widgets are added only after Open completes; the resource name is
					// released if Open throws, so the device can be selected again.
					ActivateItem(new OscilloscopeWidgetViewModel(driver, message.Info));
					ActivateItem(new GeneralDeviceDataWidgetViewModel(driver, message.Info));
				}
				catch (Exception)
				{
					lock (_openResources)
						_openResources.Remove(message.Info.ResourceName);
				}
			}, TaskCreationOptions.LongRunning);
		}
	}
}
