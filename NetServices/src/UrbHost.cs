using System;

namespace Net.Services
{
  /// <summary>
  /// The host the start hands to the tools: over the loaded network (027's UrbNetServiceAdapter in
  /// the ElbeBex start), which it registers in its container as <see cref="IUddbNetService"/>.
  /// Disposing it disposes the services the helpers created in its container (map, tracers,
  /// trace listener), not the network.
  /// </summary>
  public class UrbHost : IUrbHost, IDisposable
  {
    private readonly UrbIoC _ioc = new UrbIoC();
    private readonly IUddbNetService _net;

    public UrbHost(IUddbNetService net)
    {
      if (net == null) throw new ArgumentNullException(nameof(net));
      _net = net;
      _ioc.Register(net);
    }

    public IUrbIoC IoC => _ioc;

    public IMapService GetMap()
    {
      return _ioc.GetOrAdd<IMapService>(() => new MapService(_net));
    }

    /// <summary>
    /// One service per type for this host, created by <paramref name="create"/> on first use.
    /// </summary>
    public static T GetShared<T>(IUrbHost host, Func<IUddbNetService, T> create)
    {
      var net = host.IoC.Resolve<IUddbNetService>();
      var ioc = host.IoC as UrbIoC;
      if (ioc != null)
        return ioc.GetOrAdd(() => create(net));
      T service;
      if (!host.IoC.TryResolve(out service))
      {
        service = create(net);
        host.IoC.Register(service);
      }
      return service;
    }

    public void Dispose()
    {
      _ioc.Dispose(_net);
    }
  }
}
