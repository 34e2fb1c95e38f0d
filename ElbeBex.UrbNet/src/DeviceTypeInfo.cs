/*
 * Carries a device type's title, description and two integer identifiers, set either through the
 * public setters or, inside the assembly, from an iDevice.
 */
using Tormeno.Net.Desc;

namespace ElbeBex.UrbNet
{
	public class DeviceTypeInfo
	{
		internal DeviceTypeInfo(iDevice iDevice)
		{
			Title = iDevice.Title;
			// The description comes from the device's Text member.
			Description = iDevice.Text;
			Vid = iDevice.VID;
			Cid = iDevice.CID;
		}

		public DeviceTypeInfo()
		{
		}

		public string Title { get; set; }

		public string Description { get; set; }

		public int Vid { get; set; }

		public int Cid { get; set; }
	}
}
