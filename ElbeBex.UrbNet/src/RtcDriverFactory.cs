/*
 * Registers RtcDriver for IRtcDriver. Create returns a new driver on each call and ignores its
 * arguments, so callers must run Init before use. Disposal just sets a flag.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Tormeno.Net;

namespace ElbeBex.UrbNet
{
    public class RtcDriverFactory : INetServiceFactory
    {
        #region Implementation of IAsyncDisposable

        public bool IsDisposed { get; private set; }

        public Task DisposeAsync()
        {
            return Task.Factory.StartNew(() => IsDisposed = true);
        }

        #endregion

        #region Implementation of INetServiceFactory

        public Type ServiceType => typeof (IRtcDriver);

        public INetService Create(IUrbNetService urbNet, iVirtualNet defaultNet, iUser netUser, VirtualDevice clientDevice)
        {
            return new RtcDriver();
        }

        #endregion
    }
}
