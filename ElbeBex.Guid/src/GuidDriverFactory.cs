/*
 * Supplies the guid driver to the net layer. A shared, MEF-exported factory builds a new
 * GuidDriver on each Create call. An extension method obtains an IGuidDriver from an
 * IUrbNetService and initialises it with a path before returning it.
 */
using System;
using System.ComponentModel.Composition;
using Tormeno.Net;
using ElbeBex.UrbNet;
using IAsyncDisposable = ElbeBex.UrbNet.IAsyncDisposable;

namespace ElbeBex.Guid
{
    [Export(typeof(INetServiceFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class GuidDriverFactory : INetServiceFactory, IAsyncDisposable
    {
        #region IAsyncDisposable Members

        public bool IsDisposed
        {
            get;
            private set;
        }

        /// <summary>
        /// Only sets IsDisposed, inside a task started by Task.Factory. Create does not read the
        /// flag.
        /// </summary>
        public System.Threading.Tasks.Task DisposeAsync()
        {
            return System.Threading.Tasks.Task.Factory.StartNew(() => IsDisposed = true);
        }

        #endregion IAsyncDisposable Members

        #region INetServiceFactory Members

        public Type ServiceType
        {
            get
            {
                return typeof(IGuidDriver);
            }
        }

        /// <summary>
        /// All four arguments are ignored, and each call returns a new GuidDriver without calling
        /// Init.
        /// </summary>
        public INetService Create(IUrbNetService urbNet, iVirtualNet defaultNet, iUser netUser, VirtualDevice clientDevice)
        {
            return new GuidDriver();
        }

        #endregion INetServiceFactory Members
    }

    public static class GuidDriverFactoryHelper
    {
        /// <summary>
        /// Init is awaited before the driver is returned, so the caller never gets a driver whose
        /// Init has not finished. A failure in Init reaches the caller through the returned task.
        /// </summary>
        public static async System.Threading.Tasks.Task<IGuidDriver> GetGuid(this IUrbNetService src, string virtualPath)
        {
            var service = src.CreateService<IGuidDriver>();
            await service.Init(virtualPath);
            return service;
        }
    }
}
