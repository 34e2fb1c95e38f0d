/*
 * Builds the device map service as a DeviceMapService over the default virtual net; the other
 * arguments passed in go unused.
 */
using Tormeno.Net;

namespace ElbeBex.UrbNet
{
    public class DeviceMapFactory:SingletonNetThreadServiceFactory<IDeviceMapService>
    {
        protected override IDeviceMapService InternalCreateServiceOnce(IUrbNetService urbNet, iVirtualNet defaultNet, iUser netUser, VirtualDevice clientDevice)
        {
            return new DeviceMapService(defaultNet);
        }
    }
}
