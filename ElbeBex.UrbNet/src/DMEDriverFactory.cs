/*
 * Creates the IDMEDriver network service and has no state of its own to release.
 */
using System;
using System.Threading.Tasks;
using Tormeno.Net;

namespace ElbeBex.UrbNet
{
    public class DMEDriverFactory : INetServiceFactory
    {
        public bool IsDisposed { get; set; }

        public Task DisposeAsync()
        {
            // Nothing to release, so this just returns a task that completes at once.
            return Task.Factory.StartNew(() => { });
        }

        public Type ServiceType => typeof (IDMEDriver);

        public INetService Create(IUrbNetService urbNet, iVirtualNet defaultNet, iUser netUser, VirtualDevice clientDevice)
        {
            // The driver comes back uninitialised; its Init must run before it reports any
            // telemetry.
            return new DMEDriver();
        }
    }
}
