using System;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Tormeno.Net;
using Tormeno.Net.Desc;
using Tormeno.Net.FrontEnd;

namespace Net.Services
{
  /// <summary>
  /// How one request to a device ended.
  /// </summary>
  public enum UrbActionState
  {
    None,
    Error,
    Timeout,
    DeviceError
  }

  /// <summary>
  /// One request of a driver to its device and how it ended (the drivers' OnAction stream).
  /// </summary>
  public class UrbAction
  {
    public UrbAction(string devicePath, string name, UrbActionState state)
    {
      DevicePath = devicePath;
      Name = name;
      ActionState = state;
    }

    public string DevicePath { get; }
    public string Name { get; }
    public UrbActionState ActionState { get; }
  }

  /// <summary>
  /// A request of a driver that the device did not answer, or answered with an error.
  /// </summary>
  public class UrbActionException : Exception
  {
    public UrbActionException(string devicePath, string name, UrbActionState state, string reason)
      : base(string.Format("{0}: {1} failed ({2}: {3})", devicePath, name, state, reason))
    {
      DevicePath = devicePath;
      Name = name;
      ActionState = state;
    }

    public string DevicePath { get; }
    public string Name { get; }
    public UrbActionState ActionState { get; }
  }

  /// <summary>
  /// Reads and writes the properties and calls the methods of one device's interfaces from the
  /// net's master hub; each request runs on the net thread and completes with the reply or fails
  /// with <see cref="UrbActionException"/>. Every request is reported on <see cref="OnAction"/>.
  /// </summary>
  public class UrbChannel : IDisposable
  {
    public const int Timeout = 3000;

    private readonly IUddbNetService _net;
    private readonly System.Collections.Generic.Dictionary<int, iRemoteClientInterface> _ifcs = new System.Collections.Generic.Dictionary<int, iRemoteClientInterface>();
    private readonly Subject<UrbAction> _actions = new Subject<UrbAction>();
    private bool _disposed;

    public UrbChannel(IUddbNetService net, string path, int vid)
    {
      _net = net ?? throw new ArgumentNullException(nameof(net));
      DevicePath = path ?? throw new ArgumentNullException(nameof(path));
      Vid = vid;
    }

    public string DevicePath { get; }
    public int Vid { get; }
    public IUddbNetService Net => _net;

    public IObservable<UrbAction> OnAction => _actions;

    /// <summary>
    /// The device's interface with the id, opened once (on the net thread).
    /// </summary>
    private iRemoteClientInterface Interface(int ifcId)
    {
      if (_disposed) throw new ObjectDisposedException(DevicePath);
      iRemoteClientInterface ifc;
      if (!_ifcs.TryGetValue(ifcId, out ifc))
      {
        ifc = _net.Net.makeCustomRemoteInterface(new MailAddress(new NetPath(DevicePath)), ifcId, Vid);
        if (ifc == null)
          throw new InvalidOperationException(string.Format("Device {0} (VID {1}) has no interface {2}", DevicePath, Vid, ifcId));
        _ifcs.Add(ifcId, ifc);
      }
      return ifc;
    }

    public Task<Instance> Get(int ifcId, string property)
    {
      return Send(property, ifc => ifc.get(property), null, ifcId);
    }

    /// <summary>
    /// Writes the value (copied into the request) and completes when the device confirms.
    /// </summary>
    public Task Set(int ifcId, string property, Instance value)
    {
      return Send(property, ifc => ifc.set(property), r => ((iPropertyRequest)r).Value.copyFrom(value), ifcId);
    }

    public Task<Instance> Call(int ifcId, string method, Action<Tormeno.Net.Desc.Tuple> fill)
    {
      return Send(method, ifc => ifc.call(method), r => fill?.Invoke(((iMethodRequest)r).Args), ifcId);
    }

    private Task<Instance> Send(string name, Func<iRemoteClientInterface, object> make, Action<object> fill, int ifcId = -1)
    {
      var done = new TaskCompletionSource<Instance>(TaskCreationOptions.RunContinuationsAsynchronously);
      NetThread.RunAsync(_net, () =>
      {
        var ifc = Interface(ifcId < 0 ? WellKnownStuff.getInterfaceID(WellKnownInterface.device) : ifcId);
        var request = make(ifc);
        if (request == null)
          throw new InvalidOperationException(string.Format("{0}: interface {1} has no element {2}", DevicePath, ifcId, name));
        fill?.Invoke(request);
        if (request is iPropertyRequest p)
        {
          p.OnComplete = new ClientProxy<iPropertyRequest>((h, ret, tag) => Reply(done, name, ret, h), (h, side, rc, tag) => Fail(done, name, side, rc, h));
          p.send(Timeout);
        }
        else
        {
          var m = (iMethodRequest)request;
          m.OnComplete = new ClientProxy<iMethodRequest>((h, ret, tag) => Reply(done, name, ret, h), (h, side, rc, tag) => Fail(done, name, side, rc, h));
          m.send(Timeout);
        }
      }).ContinueWith(t =>
      {
        _actions.OnNext(new UrbAction(DevicePath, name, UrbActionState.Error));
        done.TrySetException(new UrbActionException(DevicePath, name, UrbActionState.Error, t.Exception.InnerException.Message));
      }, TaskContinuationOptions.OnlyOnFaulted);
      return done.Task;
    }

    private void Reply(TaskCompletionSource<Instance> done, string name, Instance ret, IDisposable request)
    {
      _actions.OnNext(new UrbAction(DevicePath, name, UrbActionState.None));
      done.TrySetResult(ret?.clone());
      request.Dispose();
    }

    private void Fail(TaskCompletionSource<Instance> done, string name, eErrorSide side, ResultCode rc, IDisposable request)
    {
      var state = side == eErrorSide.Remote ? UrbActionState.DeviceError
        : ResultCode.makeTimeout().Equals(rc) ? UrbActionState.Timeout : UrbActionState.Error;
      _actions.OnNext(new UrbAction(DevicePath, name, state));
      done.TrySetException(new UrbActionException(DevicePath, name, state, rc.ToString()));
      request.Dispose();
    }

    public void Dispose()
    {
      if (_disposed) return;
      _disposed = true;
      var ifcs = new System.Collections.Generic.List<iRemoteClientInterface>(_ifcs.Values);
      _ifcs.Clear();
      NetThread.RunAsync(_net, () => ifcs.ForEach(c => c.Dispose()));
      _actions.OnCompleted();
    }
  }
}
