/*
 * Describes one cache change as raised by DeviceMapService: AddDevice carries only NewInfo,
 * RemoveDevice only OldInfo, and InfoUpdated carries both.
 */
namespace ElbeBex.UrbNet
{
    public class DeviceMapEvent
    {
        public DeviceMapEventType Type { get; set; }
        public DeviceInfo OldInfo { get; set; }
        public DeviceInfo NewInfo { get; set; }

        public DeviceMapEvent(DeviceMapEventType type, DeviceInfo oldInfo, DeviceInfo newInfo)
        {
            Type = type;
            OldInfo = oldInfo;
            NewInfo = newInfo;
        }
    }
}
