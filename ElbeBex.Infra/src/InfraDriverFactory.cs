/*
 * Supplies InfraDriver instances for the IInfraDriver service type. Create ignores its network,
 * user and device arguments and returns a new, uninitialized driver on each call, so callers must
 * run Init before use.
 */
namespace ElbeBex.Infra
{
    using System;
    using System.Threading.Tasks;

    using ElbeBex.UrbNet;

    using iUser = global::Tormeno.Net.iUser;
    using iVirtualNet = global::Tormeno.Net.iVirtualNet;
    using VirtualDevice = global::Tormeno.Net.VirtualDevice;

    public class InfraDriverFactory : INetServiceFactory
    {
        public bool IsDisposed { get; private set; }

        public Task DisposeAsync()
        {
            return Task.Factory.StartNew(() => this.IsDisposed = true);
        }

        public Type ServiceType => typeof(IInfraDriver);

        public INetService Create(IUrbNetService urbNet, iVirtualNet defaultNet, iUser netUser, VirtualDevice clientDevice)
        {
            return new InfraDriver();
        }
    }
}
