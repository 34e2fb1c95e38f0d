/*
 * Factory for the IVorDriver service type. Create ignores all its arguments and returns a new
 * VorDriver on which Init has not been called.
 */
using ElbeBex.Core;
using System;
using System.Threading.Tasks;

namespace ElbeBex.UrbNet
{
    public class VorDriverFactory : INetServiceFactory
    {
        #region IAsyncDisposable

        public bool IsDisposed { get; set; }

        public Task DisposeAsync()
        {
            // The factory holds no resources, so disposing it only sets IsDisposed inside a
            // started task.
            return Task.Factory.StartNew(() => 
            {
                IsDisposed = true;
            });
        }

        #endregion

        public Type ServiceType
        {
            get { return typeof(IVorDriver); }
        }

        public INetService Create(IUrbNetService urbNet, global::Tormeno.Net.iVirtualNet defaultNet, global::Tormeno.Net.iUser netUser, global::Tormeno.Net.VirtualDevice clientDevice)
        {
            return new VorDriver();
        }
    }
}
