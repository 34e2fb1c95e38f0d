using System;
using System.Threading.Tasks;
using Net.Services.Drivers.Boot;

namespace Net.Services.Booty
{
  /// <summary>
  /// The BOOTY interface of a device in work mode: restarts it into its firmware loader.
  /// </summary>
  public interface IBootyDriver : IDisposable
  {
    string DevicePath { get; }

    /// <summary>
    /// Fails with <see cref="BootException"/> when the device refuses (e.g. a wrong password).
    /// </summary>
    Task RebootToBootloaderMode(string password);
  }

  public static class BootyHelper
  {
    public const string InterfaceName = "BOOTY";

    /// <summary>
    /// The BOOTY driver of the device at <paramref name="path"/>; the interface is opened at each
    /// call.
    /// </summary>
    public static Task<IBootyDriver> GetBooty(this IUrbHost host, string path)
    {
      var net = host.IoC.Resolve<IUddbNetService>();
      return Task.FromResult<IBootyDriver>(new BootyDriver(net, path));
    }
  }
}

namespace Net.Services.Drivers.Boot
{
  using Net.Services.Booty;

  public class BootyDriver : IBootyDriver
  {
    public const int Timeout = 3000;

    private readonly BootRemote _remote;

    public BootyDriver(IUddbNetService net, string path)
    {
      _remote = new BootRemote(net, path, BootyHelper.InterfaceName);
    }

    public string DevicePath => _remote.DevicePath;

    public async Task RebootToBootloaderMode(string password)
    {
      var ret = await _remote.Call("rebootToBootloader", a => a["password"].Value = password ?? string.Empty, Timeout).ConfigureAwait(false);
      var rc = (EResultEnum)ret.AsLong();
      if (rc != EResultEnum.OK)
        throw new BootException(rc, "rebootToBootloader");
    }

    public void Dispose()
    {
      _remote.Dispose();
    }
  }
}
