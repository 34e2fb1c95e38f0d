/*
 * Registers GLIDEDriver2 as the service for IGLIDEDriver2; Create ignores its arguments and
 * returns a new driver that still needs Init with a path, configuration and RCU driver.
 */
using System;
using System.Threading.Tasks;
using Tormeno.Net;

namespace ElbeBex.UrbNet
{
    public class GLIDEDriverFactory : INetServiceFactory
    {
        public bool IsDisposed { get; set; }

        public Task DisposeAsync()
        {
            return Task.Factory.StartNew(() => { });
        }

        public Type ServiceType { get { return typeof(IGLIDEDriver2); } }
        public INetService Create(IUrbNetService urbNet, iVirtualNet defaultNet, iUser netUser, VirtualDevice clientDevice)
        {
            return new GLIDEDriver2();
        }
    }

}
