using System;
using System.Linq;
using System.Threading.Tasks;
using Tormeno.Net;
using Tormeno.Net.Desc;
using Tormeno.Net.FrontEnd;

namespace Net.Services.Rdf
{
  /// <summary>
  /// One RDF-734 interface of a device (RDF734v3 or RDF734v4), its methods called and its
  /// properties read and written from the net's master hub; each request is answered (or failed)
  /// on the net thread.
  /// </summary>
  internal class RdfRemote : IDisposable
  {
    public static readonly string[] InterfaceNames = { "RDF734v4", "RDF734v3" };
    public const int Timeout = 3000;

    private readonly IUddbNetService _net;
    private iRemoteClientInterface _ifc;

    private RdfRemote(IUddbNetService net, string path, iRemoteClientInterface ifc)
    {
      _net = net;
      Path = path;
      _ifc = ifc;
    }

    public string Path { get; }

    /// <summary>
    /// The first of <see cref="InterfaceNames"/> the device at the path lists, or null when the
    /// map has no such device or the device has none of them.
    /// </summary>
    public static Task<RdfRemote> Open(IUrbHost host, string path)
    {
      var net = host.IoC.Resolve<IUddbNetService>();
      return NetThread.RunAsync(net, () =>
      {
        var device = net.Net.Map.getDevice(new NetPath(path));
        if (device?.Description == null)
          return null;
        foreach (var name in InterfaceNames)
        {
          if (device.Description.getInterface(name) == null)
            continue;
          var ifc = device.getClientInterface(name, (iLocalDevice)net.Net.MasterHub, SystemUser.Instance);
          if (ifc != null)
            return new RdfRemote(net, path, ifc);
        }
        return null;
      });
    }

    /// <summary>
    /// The interface described for <paramref name="vid"/>, addressed to the path whether or not the
    /// map knows a device there.
    /// </summary>
    public static Task<RdfRemote> Open(IUrbHost host, string path, int vid)
    {
      var net = host.IoC.Resolve<IUddbNetService>();
      return NetThread.RunAsync(net, () =>
      {
        var device = net.DeviceLibrary.getDevice(vid);
        if (device == null)
          return null;
        foreach (var name in InterfaceNames)
        {
          var desc = device.getInterface(name);
          if (desc == null)
            continue;
          var ifc = net.Net.makeCustomRemoteInterface(new MailAddress(new NetPath(path)), desc.ID, vid);
          if (ifc != null)
            return new RdfRemote(net, path, ifc);
        }
        return null;
      });
    }

    public bool HasMethod(string name)
    {
      return NetThread.Invoke(_net, () => _ifc.Interface.Methods.Items.Any(a => a.Description.Name == name));
    }

    public bool HasProperty(string name)
    {
      return NetThread.Invoke(_net, () => _ifc.Interface.Properties.Items.Any(a => a.Description.Name == name));
    }

    /// <summary>
    /// Calls the method with its arguments filled; completes with (a copy of) the reply.
    /// </summary>
    public Task<Instance> Call(string method, Action<Tormeno.Net.Desc.Tuple> fill = null)
    {
      var done = new TaskCompletionSource<Instance>(TaskCreationOptions.RunContinuationsAsynchronously);
      NetThread.RunAsync(_net, () =>
      {
        var ifc = _ifc ?? throw new ObjectDisposedException(nameof(RdfRemote));
        var request = ifc.call(method,
          (h, ret, tag) =>
          {
            done.TrySetResult(ret?.clone());
            h.Dispose();
          },
          (h, side, rc, tag) =>
          {
            done.TrySetException(new InvalidOperationException(string.Format("{0} of {1} failed: {2}", method, Path, rc)));
            h.Dispose();
          });
        if (request == null)
          throw new InvalidOperationException(string.Format("{0} has no method {1}", Path, method));
        fill?.Invoke(request.Args);
        request.send(Timeout);
      }).ContinueWith(t => done.TrySetException(t.Exception.InnerExceptions), TaskContinuationOptions.OnlyOnFaulted);
      return done.Task;
    }

    public Task<Instance> Read(string property)
    {
      var done = new TaskCompletionSource<Instance>(TaskCreationOptions.RunContinuationsAsynchronously);
      NetThread.RunAsync(_net, () =>
      {
        var ifc = _ifc ?? throw new ObjectDisposedException(nameof(RdfRemote));
        var request = ifc.get(property,
          (h, ret, tag) =>
          {
            done.TrySetResult(ret?.clone());
            h.Dispose();
          },
          (h, side, rc, tag) =>
          {
            done.TrySetException(new InvalidOperationException(string.Format("{0} of {1} failed: {2}", property, Path, rc)));
            h.Dispose();
          });
        if (request == null)
          throw new InvalidOperationException(string.Format("{0} has no property {1}", Path, property));
        request.send(Timeout);
      }).ContinueWith(t => done.TrySetException(t.Exception.InnerExceptions), TaskContinuationOptions.OnlyOnFaulted);
      return done.Task;
    }

    public void Dispose()
    {
      var ifc = _ifc;
      _ifc = null;
      if (ifc != null)
        NetThread.RunAsync(_net, ifc.Dispose);
    }
  }
}
