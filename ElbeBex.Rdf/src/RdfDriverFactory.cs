/*
 * Exports the factory for the IRdfDriver net service. Create ignores all of its arguments and
 * returns a new RdfDriverProxy on each call.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Tormeno.Net;
using ElbeBex.UrbNet;

namespace ElbeBex.Rdf
{
    [Export(typeof(INetServiceFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class RdfDriverFactory: INetServiceFactory
    {
        public bool IsDisposed { get; private set; }

        public Task DisposeAsync()
        {
            // Only marks the factory as disposed; the factory holds nothing else.
            return Task.Factory.StartNew(() => IsDisposed = true);
        }

        public Type ServiceType => typeof(IRdfDriver);
        public INetService Create(IUrbNetService urbNet, iVirtualNet defaultNet, iUser netUser, VirtualDevice clientDevice)
        {
            return new RdfDriverProxy();
        }
    }
}
