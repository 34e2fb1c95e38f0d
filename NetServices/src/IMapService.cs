using System.Threading.Tasks;

namespace Net.Services
{
  /// <summary>
  /// The devices of the net as the net's topology knows them now.
  /// </summary>
  public interface IMapService
  {
    /// <summary>
    /// The device at the virtual path, or null when the map does not know one there.
    /// </summary>
    DeviceInfo GetDevice(string virtualPath);

    /// <summary>
    /// A short id of the device at the path for log lines: "DisplayName[path]", or the path alone
    /// when no device is known there.
    /// </summary>
    string GetDeviceId(string virtualPath);

    /// <summary>
    /// Asks the device at the path for its identity again; completes when it answers or the ping
    /// gives up, after which <see cref="GetDevice"/> shows what was found.
    /// </summary>
    Task RefreshDevice(string virtualPath);
  }
}
