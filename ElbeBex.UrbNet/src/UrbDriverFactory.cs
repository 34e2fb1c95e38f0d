/*
 * Creates an UrbDriver bound to the default virtual network, client device and network user passed
 * to it.
 */
using Tormeno.Net;

namespace ElbeBex.UrbNet
{
    public class UrbDriverFactory : NetThreadServiceFactory<IUrbDriver>
    {
        protected override IUrbDriver InternalCreateService(IUrbNetService urbNet, iVirtualNet defaultNet, iUser netUser,
            VirtualDevice clientDevice)
        {
            return new UrbDriver(defaultNet, clientDevice, netUser);
        }
    }
}
