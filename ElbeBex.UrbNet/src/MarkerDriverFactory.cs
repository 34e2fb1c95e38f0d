/*
 * Registers MarkerDriver as the implementation of IMarkerDriver. Create hands out a new,
 * unconnected driver on each call and ignores its arguments, and disposal only sets a flag.
 */
using System;
using System.Threading.Tasks;
using Tormeno.Net;

namespace ElbeBex.UrbNet
{
    public class MarkerDriverFactory :
        INetServiceFactory
    {
        #region Implementation of IAsyncDisposable

        public bool IsDisposed { get; set; }

        public Task DisposeAsync()
        {
            // Sets the flag on a thread-pool task; the factory has no other state to release.
            return Task.Factory.StartNew(() =>
                                         {
                                             IsDisposed = true;
                                         });
        }

        #endregion

        #region Implementation of INetServiceFactory

        public Type ServiceType => typeof (IMarkerDriver);

        public INetService Create(IUrbNetService urbNet, iVirtualNet defaultNet, iUser netUser,
            VirtualDevice clientDevice)
        {
            return new MarkerDriver();
        }

        #endregion

    }
}
