/*
 * Names IRcuDriver as its service type and returns a new, uninitialised RcuDriver from each
 * Create, ignoring the arguments, so the caller must run Init. DisposeAsync only completes an
 * empty task.
 */
using System;
using System.Threading.Tasks;
using Tormeno.Net;

namespace ElbeBex.UrbNet
{
    public class RcuDriverFactory : INetServiceFactory
    {
        public bool IsDisposed { get; set; }
        public Task DisposeAsync()
        {
            return Task.Factory.StartNew(() => { });
        }
        public Type ServiceType
        {
            get { return typeof(IRcuDriver); }
        }
        public INetService Create(IUrbNetService urbNet, iVirtualNet defaultNet, iUser netUser, VirtualDevice clientDevice)
        {
            return new RcuDriver();
        }
    }
}
