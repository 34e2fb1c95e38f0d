using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tormeno.Net;
using Tormeno.Net.Desc.Profile;
using Tormeno.Net.FrontEnd;
using Tormeno.Net.Service.Trace;
using Tormeno.Net.Service.Trace.Entities;

namespace Net.Services.Trace
{
  /// <summary>
  /// Sends user-action records (global actions of the description database) with 030's
  /// <see cref="PublisherService"/> from the local device that serves the Trace interface to the
  /// trace echo group, where the DMS (or any <see cref="CollectorService"/>) records them. One per
  /// host, shared by all its tracers.
  /// </summary>
  public class TracePublisher : IDisposable
  {
    /// <summary>
    /// Echo group of the trace collectors (the DMS listens there).
    /// </summary>
    public static readonly int TraceEcho = WellKnownEcho.TraceService.getEchoID();

    private readonly IUddbNetService _net;
    private PublisherService _publisher;

    public TracePublisher(IUddbNetService net)
    {
      _net = net ?? throw new ArgumentNullException(nameof(net));
    }

    /// <summary>
    /// Sends one record: <paramref name="user"/> did action <paramref name="actionName"/> of global
    /// service <paramref name="serviceName"/> on the device at <paramref name="devicePath"/> (none
    /// when null or unknown to the map), with the action's arguments set by name. Fails when the
    /// database does not describe the action or one of the arguments.
    /// </summary>
    public Task Trace(string serviceName, string actionName, string user, string devicePath, params KeyValuePair<string, object>[] args)
    {
      return NetThread.RunAsync(_net, () =>
      {
        var action = CreateAction(serviceName, actionName, args);
        var publisher = GetPublisher();
        var tracer = publisher.makeTracer(new LocalUserField(user ?? string.Empty),
          EmptyField<eNamespaceOption>.Instance, EmptyField<eObjectOption>.Instance);
        var device = devicePath == null ? null : _net.Net.Map.getDevice(new NetPath(devicePath));
        if (device != null)
        {
          tracer.setObject(device);
          if (!string.IsNullOrEmpty(device.InstanceCard?.Namespace))
            tracer.setNamespace(device);
        }
        tracer.trace(action);
      });
    }

    private iGlobalAction CreateAction(string serviceName, string actionName, KeyValuePair<string, object>[] args)
    {
      var service = _net.GlobalActionLibrary.getService(serviceName);
      if (service == null)
        throw new GlobalActionException(string.Format("Global service '{0}' is not described", serviceName));
      var description = service.getAction(actionName);
      if (description == null)
        throw new GlobalActionException(string.Format("Global action '{0}.{1}' is not described", serviceName, actionName));
      var action = description.instantiate();
      foreach (var arg in args)
        action.Args[arg.Key].Value = arg.Value;
      return action;
    }

    private PublisherService GetPublisher()
    {
      if (_publisher != null)
        return _publisher;
      var traceId = WellKnownStuff.getInterfaceID(WellKnownInterface.Trace);
      var sender = _net.Net.AllDevices.FirstOrDefault(a => ((iLocalDevice)a).getServerInterface(traceId) != null);
      if (sender == null)
        throw new InvalidOperationException("No local device of the net serves the Trace interface");
      _publisher = new PublisherService(sender, new EchoAddress(TraceEcho));
      return _publisher;
    }

    public void Dispose()
    {
      var publisher = _publisher;
      _publisher = null;
      if (publisher != null)
        NetThread.RunAsync(_net, publisher.Dispose);
    }
  }

  /// <summary>
  /// Base of the tracers: each names its global service; each record goes through the host's
  /// <see cref="TracePublisher"/>.
  /// </summary>
  public abstract class TracerBase
  {
    private readonly TracePublisher _publisher;

    protected TracerBase(TracePublisher publisher, string serviceName)
    {
      _publisher = publisher ?? throw new ArgumentNullException(nameof(publisher));
      ServiceName = serviceName;
    }

    /// <summary>
    /// Name of the global service (an item of GlobalServiceRegistry) whose actions this tracer
    /// sends.
    /// </summary>
    public string ServiceName { get; }

    protected Task Trace(string actionName, string user, string devicePath, params KeyValuePair<string, object>[] args)
    {
      return _publisher.Trace(ServiceName, actionName, user, devicePath, args);
    }

    protected static KeyValuePair<string, object> Arg(string name, object value)
    {
      return new KeyValuePair<string, object>(name, value);
    }
  }
}
