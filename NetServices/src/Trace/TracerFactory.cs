/*
 * Hands out tracers for a host. The publisher is made once per host and kept in the host's
 * container, while each tracer getter builds a new tracer around it.
 */
namespace Net.Services.Trace
{
  /// <summary>
  /// The tracers of a host; all share the host's one <see cref="TracePublisher"/>.
  /// </summary>
  public static class TracerFactory
  {
    public static TracePublisher GetPublisher(IUrbHost host)
    {
      // The first call creates the publisher, and later calls return that same one.
      return UrbHost.GetShared(host, net => new TracePublisher(net));
    }

    public static TormenoTracer GetTracerTormeno(IUrbHost host)
    {
      return new TormenoTracer(GetPublisher(host));
    }

    public static RcuCTracer GetTracerRcu(IUrbHost host)
    {
      return new RcuCTracer(GetPublisher(host));
    }

    public static CfgTracer GetTracerCfg(IUrbHost host)
    {
      return new CfgTracer(GetPublisher(host));
    }

    public static BootTracer GetTracerBoot(IUrbHost host)
    {
      return new BootTracer(GetPublisher(host));
    }
  }
}
