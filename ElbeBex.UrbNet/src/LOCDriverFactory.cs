/*
 * Factory that always reports ILOCDriver2 as its service type and returns a new LOCDriver2 from
 * every Create call, ignoring all its arguments.
 */
using System;
using Tormeno.Net;
using Tormeno.Net.Desc;
using System.Threading.Tasks;

namespace ElbeBex.UrbNet
{
    public class LOCDriverFactory : INetServiceFactory, IAsyncDisposable
    {
        public bool IsDisposed { get; set; }

        public Task DisposeAsync()
        {
            // Disposal does no work: it returns a task that runs an empty action.
            return Task.Factory.StartNew(() => { });
        }

        public Type ServiceType
        {
            get { return typeof(ILOCDriver2); }
        }

        public INetService Create(IUrbNetService urbNet, iVirtualNet defaultNet, iUser netUser, VirtualDevice clientDevice)
        {
            return new LOCDriver2();
        }
    }
}
