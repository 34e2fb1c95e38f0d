using System;
using System.Threading.Tasks;
using Tormeno.Net;
using Tormeno.Net.Desc;
using Tormeno.Net.FrontEnd;

namespace Net.Services
{
  /// <summary>
  /// The device's own (private) interface as its description <see cref="Vid"/> gives it, at a
  /// path of the net: its properties read and written and its methods called, each as one request
  /// sent on the net thread and answered (or failed with <see cref="DeviceCallException"/>).
  /// </summary>
  public class DeviceRemote : IDisposable
  {
    public const int Timeout = 3000;

    private readonly IUddbNetService _net;
    private iRemoteClientInterface _ifc;

    public DeviceRemote(IUddbNetService net, string path, int vid)
    {
      _net = net ?? throw new ArgumentNullException(nameof(net));
      Path = path ?? throw new ArgumentNullException(nameof(path));
      Vid = vid;
      _ifc = net.Net.makeCustomRemoteInterface(new MailAddress(new NetPath(path)),
        WellKnownStuff.getInterfaceID(WellKnownInterface.device), vid);
      if (_ifc == null)
        throw new InvalidOperationException(string.Format("Device {0} (VID {1}) has no interface of its own", path, vid));
    }

    public string Path { get; }

    public int Vid { get; }

    public IUddbNetService Net => _net;

    /// <summary>
    /// Reads the property; completes with a copy of its value.
    /// </summary>
    public Task<Instance> Get(string name)
    {
      var done = new TaskCompletionSource<Instance>(TaskCreationOptions.RunContinuationsAsynchronously);
      Run(done, name, ifc =>
      {
        var request = ifc.get(name,
          (h, value, tag) => { done.TrySetResult(value?.clone()); h.Dispose(); },
          (h, side, rc, tag) => { Fail(done, name, rc); h.Dispose(); });
        if (request == null)
          throw new DeviceCallException(string.Format("{0} of {1} has no property {2}", Vid, Path, name));
        request.send(Timeout);
      });
      return done.Task;
    }

    /// <summary>
    /// Writes the property: <paramref name="fill"/> sets its value (the value starts as the
    /// type's defaults).
    /// </summary>
    public Task Set(string name, Action<Instance> fill)
    {
      var done = new TaskCompletionSource<Instance>(TaskCreationOptions.RunContinuationsAsynchronously);
      Run(done, name, ifc =>
      {
        var request = ifc.set(name,
          (h, value, tag) => { done.TrySetResult(null); h.Dispose(); },
          (h, side, rc, tag) => { Fail(done, name, rc); h.Dispose(); });
        if (request == null)
          throw new DeviceCallException(string.Format("{0} of {1} has no property {2}", Vid, Path, name));
        fill(request.Value);
        request.send(Timeout);
      });
      return done.Task;
    }

    /// <summary>
    /// Calls the method with its arguments filled by <paramref name="fill"/> (may be null);
    /// completes with a copy of its result.
    /// </summary>
    public Task<Instance> Call(string name, Action<Tormeno.Net.Desc.Tuple> fill = null, int timeout = Timeout)
    {
      var done = new TaskCompletionSource<Instance>(TaskCreationOptions.RunContinuationsAsynchronously);
      Run(done, name, ifc =>
      {
        var request = ifc.call(name,
          (h, ret, tag) => { done.TrySetResult(ret?.clone()); h.Dispose(); },
          (h, side, rc, tag) => { Fail(done, name, rc); h.Dispose(); });
        if (request == null)
          throw new DeviceCallException(string.Format("{0} of {1} has no method {2}", Vid, Path, name));
        fill?.Invoke(request.Args);
        request.send(timeout);
      });
      return done.Task;
    }

    private void Fail(TaskCompletionSource<Instance> done, string name, object rc)
    {
      done.TrySetException(new DeviceCallException(string.Format("{0} of {1} failed: {2}", name, Path, rc)));
    }

    private void Run(TaskCompletionSource<Instance> done, string name, Action<iRemoteClientInterface> send)
    {
      NetThread.RunAsync(_net, () =>
      {
        var ifc = _ifc ?? throw new ObjectDisposedException(GetType().Name);
        send(ifc);
      }).ContinueWith(t => done.TrySetException(t.Exception.InnerExceptions), TaskContinuationOptions.OnlyOnFaulted);
    }

    public void Dispose()
    {
      var ifc = _ifc;
      _ifc = null;
      if (ifc != null)
        NetThread.RunAsync(_net, ifc.Dispose);
    }
  }

  /// <summary>
  /// A request to a device failed: the device is gone, did not answer in time, or refused it.
  /// </summary>
  public class DeviceCallException : Exception
  {
    public DeviceCallException(string message) : base(message)
    {
    }
  }
}
