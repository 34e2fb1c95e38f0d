namespace Net.Services
{
  /// <summary>
  /// The host of the driver stack that the tools are given: its container of shared services
  /// (the loaded network as <see cref="IUddbNetService"/>, and what the helpers cache there) and
  /// the device map of the net.
  /// </summary>
  public interface IUrbHost
  {
    IUrbIoC IoC { get; }

    IMapService GetMap();
  }

  /// <summary>
  /// Container of the host's shared services, one instance per service type.
  /// </summary>
  public interface IUrbIoC
  {
    /// <summary>
    /// Throws InvalidOperationException when no service of type T is registered.
    /// </summary>
    T Resolve<T>();

    bool TryResolve<T>(out T service);

    /// <summary>
    /// Registers (or replaces) the service of type T.
    /// </summary>
    void Register<T>(T service);
  }
}
