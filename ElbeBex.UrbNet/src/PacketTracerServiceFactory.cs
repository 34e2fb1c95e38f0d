/*
 * Creates a PacketTracerService over the default virtual net and ignores the other arguments.
 */
using Tormeno.Net;

namespace ElbeBex.UrbNet
{
    public class PacketTracerServiceFactory : SingletonNetThreadServiceFactory<IPacketTracerService>
    {
        protected override IPacketTracerService InternalCreateServiceOnce(IUrbNetService urbNet, iVirtualNet defaultNet, iUser netUser, VirtualDevice clientDevice)
        {
            return new PacketTracerService(defaultNet);
        }
    }
}
