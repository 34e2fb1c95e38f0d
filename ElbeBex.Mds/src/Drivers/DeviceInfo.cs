/*
 * Identifies one instrument by vendor, model and serial number, plus the resource name used to
 * open a session to it.
 */
namespace ElbeBex.Mds.Drivers
{
    public class DeviceInfo
    {
        public string Vendor { get; set; }

        public string Model { get; set; }

        public string SerialNumber { get; set; }

        public string ResourceName { get; set; }
    }
}
