using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using NLog;
using Tormeno.Net;
using Tormeno.Net.Service.Trace;
using Tormeno.Net.Service.Trace.Entities;

namespace Net.Services.Trace
{
  /// <summary>
  /// Listens to the trace echo group of the net with 030's <see cref="CollectorService"/> and
  /// hands each record on as a <see cref="TraceMessageInfo"/>. One per host
  /// (<see cref="TraceHelper.GetTraceService"/>).
  /// </summary>
  public class TraceService : IDisposable
  {
    private readonly Logger _logger = LogManager.GetCurrentClassLogger();
    private readonly IUddbNetService _net;
    private readonly Subject<TraceMessageInfo> _onMessage = new Subject<TraceMessageInfo>();
    private CollectorService _collector;

    /// <summary>
    /// The collector is created on the net thread; a net whose database lacks the Trace interface
    /// or the global actions is logged, and the service then stays silent.
    /// </summary>
    public TraceService(IUddbNetService net)
    {
      _net = net ?? throw new ArgumentNullException(nameof(net));
      NetThread.RunAsync(_net, () =>
        {
          _collector = new CollectorService(_net.Net, _net.GlobalActionLibrary, TracePublisher.TraceEcho);
          _collector.OnMessage += CollectorOnMessage;
        })
        .ContinueWith(t => _logger.Error(t.Exception, "Trace listener is not started"),
          System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);
    }

    public IObservable<TraceMessageInfo> OnMessage => _onMessage.AsObservable();

    private void CollectorOnMessage(CollectorService sender, ReceivedMessage message)
    {
      TraceMessageInfo info;
      try
      {
        info = ToInfo(message);
      }
      catch (Exception ex)
      {
        _logger.Error(ex, "Trace message is not readable: {0}", message);
        return;
      }
      _onMessage.OnNext(info);
    }

    /// <summary>
    /// Devices are named as the map knows them; a device the map does not know is named by the
    /// identity the record carries.
    /// </summary>
    public static TraceMessageInfo ToInfo(ReceivedMessage message)
    {
      var msg = message.Message;
      return new TraceMessageInfo
      {
        Created = message.Timestamp,
        User = (msg?.User as LocalUserField)?.Login ?? msg?.User?.ToString(),
        Subject = message.SubjectDevice != null ? new DeviceInfo(message.SubjectDevice).DisplayName : msg?.Subject?.ToString(),
        Object = message.ObjectDevice != null ? new DeviceInfo(message.ObjectDevice).DisplayName : msg?.Object?.ToString(),
        ObjectVirtualPath = message.ObjectDevice?.VirtualPath.ToString(),
        Address = message.SenderPath?.ToString(),
        Text = message.ToString()
      };
    }

    public void Dispose()
    {
      var collector = _collector;
      _collector = null;
      if (collector != null)
      {
        collector.OnMessage -= CollectorOnMessage;
        NetThread.RunAsync(_net, collector.Dispose);
      }
      _onMessage.OnCompleted();
      _onMessage.Dispose();
    }
  }

  public static class TraceHelper
  {
    /// <summary>
    /// The host's one trace listener, started on first call.
    /// </summary>
    public static TraceService GetTraceService(IUrbHost host)
    {
      return UrbHost.GetShared(host, net => new TraceService(net));
    }
  }
}
