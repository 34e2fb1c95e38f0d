/*
 * Creates IDME2Driver services; each Create call returns a new DME2ProxyDriver, and disposal only
 * sets a flag.
 */
using Tormeno.Net;
using ElbeBex.UrbNet;
using System;
using System.Threading.Tasks;

namespace ElbeBex.UrbNet
{
	public class DME2DriverFactory : INetServiceFactory, IAsyncDisposable
	{

		public bool IsDisposed { get; set; }

		public Task DisposeAsync()
		{
			return Task.Factory.StartNew(() => {
				IsDisposed = true;
			});
		}

		public Type ServiceType => typeof(IDME2Driver);

		public INetService Create(IUrbNetService urbNet, iVirtualNet defaultNet, iUser netUser, VirtualDevice clientDevice)
		{
			// Every argument is ignored, so no caller state reaches the returned driver.
			return new DME2ProxyDriver();
		}
	}
}
