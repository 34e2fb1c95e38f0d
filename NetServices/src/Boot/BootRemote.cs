using System;
using System.Threading.Tasks;
using Tormeno.Net;
using Tormeno.Net.Desc;
using Tormeno.Net.FrontEnd;

namespace Net.Services.Drivers.Boot
{
  /// <summary>
  /// Calls the methods of one named interface (BOOT, BOOTY) of the device at a path from the net's
  /// master hub. A device restarting into its loader (or back) comes up with another description,
  /// so the interface is opened for the VID the map knows at each call.
  /// </summary>
  internal class BootRemote : IDisposable
  {
    private readonly IUddbNetService _net;
    private readonly string _interfaceName;
    private iRemoteClientInterface _ifc;
    private int _vid = -1;
    private bool _disposed;

    public BootRemote(IUddbNetService net, string path, string interfaceName)
    {
      _net = net ?? throw new ArgumentNullException(nameof(net));
      DevicePath = path ?? throw new ArgumentNullException(nameof(path));
      _interfaceName = interfaceName;
    }

    public string DevicePath { get; }

    /// <summary>
    /// The interface of the device as it is now (on the net thread).
    /// </summary>
    private iRemoteClientInterface Interface()
    {
      if (_disposed)
        throw new ObjectDisposedException(_interfaceName);
      var device = _net.Net.Map.getDevice(new NetPath(DevicePath));
      if (device == null)
        throw new InvalidOperationException(string.Format("No device at {0}", DevicePath));
      var vid = device.Card.VID;
      if (_ifc == null || vid != _vid)
      {
        _ifc?.Dispose();
        _ifc = null;
        var desc = _net.DeviceLibrary.getInterface(vid, _interfaceName);
        if (desc == null)
          throw new InvalidOperationException(string.Format("Device {0} (VID {1}) has no {2} interface", DevicePath, vid, _interfaceName));
        _ifc = _net.Net.makeCustomRemoteInterface(new MailAddress(new NetPath(DevicePath)), desc.ID, vid);
        if (_ifc == null)
          throw new InvalidOperationException(string.Format("Device {0} (VID {1}) has no {2} interface", DevicePath, vid, _interfaceName));
        _vid = vid;
      }
      return _ifc;
    }

    /// <summary>
    /// Sends one request of the method with its arguments filled; completes with a copy of the
    /// reply, or fails with the net's result code.
    /// </summary>
    public Task<Instance> Call(string method, Action<Tormeno.Net.Desc.Tuple> fill, int timeout)
    {
      var done = new TaskCompletionSource<Instance>(TaskCreationOptions.RunContinuationsAsynchronously);
      NetThread.RunAsync(_net, () =>
      {
        var request = Interface().call(method,
          (h, ret, tag) =>
          {
            done.TrySetResult(ret?.clone());
            h.Dispose();
          },
          (h, side, rc, tag) =>
          {
            done.TrySetException(new InvalidOperationException(string.Format("{0}.{1} of {2} failed: {3}", _interfaceName, method, DevicePath, rc)));
            h.Dispose();
          });
        if (request == null)
          throw new InvalidOperationException(string.Format("{0} of {1} has no method {2}", _interfaceName, DevicePath, method));
        fill?.Invoke(request.Args);
        request.send(timeout);
      }).ContinueWith(t => done.TrySetException(t.Exception.InnerExceptions), TaskContinuationOptions.OnlyOnFaulted);
      return done.Task;
    }

    public void Dispose()
    {
      if (_disposed)
        return;
      _disposed = true;
      NetThread.RunAsync(_net, () =>
      {
        _ifc?.Dispose();
        _ifc = null;
      });
    }
  }
}
