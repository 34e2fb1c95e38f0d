/*
 * Carries the chosen device's DeviceInfo from the browser up to the oscilloscope panel.
 */
using ElbeBex.Mds.Drivers;

namespace ElbeBex.Mds
{
	public class VisaDeviceSelectedEvent
	{
		public DeviceInfo Info { get; }

		public VisaDeviceSelectedEvent(DeviceInfo info)
		{
			Info = info;
		}
	}
}
