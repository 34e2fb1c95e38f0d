/*
 * Registers FFM2Driver as the service for IFFM2Driver: Create ignores all its arguments and
 * returns a new driver that still needs Init.
 */
using System;
using System.Threading.Tasks;
using Tormeno.Net;

namespace ElbeBex.UrbNet
{
    public class FFMDriverFactory : INetServiceFactory
    {
        public bool IsDisposed { get; set; }

        public Task DisposeAsync()
        {
            return Task.Factory.StartNew(() =>{});
        }

        public Type ServiceType { get { return typeof(IFFM2Driver); } }
        public INetService Create(IUrbNetService urbNet, iVirtualNet defaultNet, iUser netUser, VirtualDevice clientDevice)
        {
            return new FFM2Driver();
        }
    }
}
