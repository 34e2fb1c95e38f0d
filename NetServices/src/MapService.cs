/*
 * Looks up and refreshes devices on the loaded net's map, sending each map access through
 * NetThread for the net given to the constructor. GetDeviceId builds on GetDevice and falls back
 * to the path itself, and RefreshDevice turns a ping callback into a Task.
 */
using System.Threading.Tasks;
using Tormeno.Net;

namespace Net.Services
{
  /// <summary>
  /// <see cref="IMapService"/> over the topology (Map) of the loaded net, read on the net thread.
  /// </summary>
  public class MapService : IMapService
  {
    private readonly IUddbNetService _net;

    public MapService(IUddbNetService net)
    {
      _net = net;
      NetThread.Learn(net);
    }

    public DeviceInfo GetDevice(string virtualPath)
    {
      if (virtualPath == null)
        return null;
      return NetThread.Invoke(_net, () =>
      {
        var device = _net.Net.Map.getDevice(new NetPath(virtualPath));
        return device == null ? null : new DeviceInfo(device);
      });
    }

    public string GetDeviceId(string virtualPath)
    {
      var device = GetDevice(virtualPath);
      return device == null ? virtualPath : device.ToString();
    }

    public Task RefreshDevice(string virtualPath)
    {
      var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
      // The task ends true when the ping reports a result and false on null, and a fault of
      // RunAsync faults it instead; asynchronous continuations keep awaiting code out of the ping
      // callback.
      NetThread.RunAsync(_net, () =>
          _net.Net.Map.ping(new NetPath(virtualPath), (sender, path, result) => done.TrySetResult(result != null)))
        .ContinueWith(t => done.TrySetException(t.Exception.InnerExceptions), TaskContinuationOptions.OnlyOnFaulted);
      return done.Task;
    }
  }
}
