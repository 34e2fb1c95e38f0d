using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Net.Services.Drivers;
using TELSAVEL.Net.Services.Probe;
using TELSAVEL.Net.Services.Probe.Model;
using Tormeno.Net;
using ProbeDriver = TELSAVEL.Net.Services.Probe.Driver;

namespace Net.Services.Probe
{
  /// <summary>
  /// One message of a device's probe stream, as 031's MessageInterpreter made it.
  /// </summary>
  public class ProbeMessage
  {
    public ProbeMessage(iMessage message)
    {
      Message = message;
    }

    public iMessage Message { get; }
  }

  /// <summary>
  /// The state of the stream's profile: 031's keeper state and, while a profile exists, its handle
  /// on the device.
  /// </summary>
  public class ProbeStreamProfileInfo
  {
    public ProfileKeeper.eState ConnectionState { get; set; }
    public int? ProfileHandle { get; set; }
  }

  /// <summary>
  /// What to subscribe to: the profile's name and password, the air policy level, the topics and
  /// the profile's message flags.
  /// </summary>
  public class ProbeStreamProfileConfig
  {
    public int Password { get; set; }
    public EAirPolicyEnum Policy { get; set; }
    public string ProfileName { get; set; }
    public IEnumerable<int> TopicsIDS { get; set; }
    /// <summary>Newer messages replace older undelivered ones on the device.</summary>
    public bool ReplaceOldMessage { get; set; }
    /// <summary>Messages stamped before the profile was opened are not passed on.</summary>
    public bool IgnoreHistory { get; set; }
  }

  /// <summary>
  /// The probe telemetry of one device: a profile opened on it through 031's ProbeService and
  /// ProfileKeeper (which keeps it alive and recovers it), its messages, states and errors.
  /// </summary>
  public interface IProbeStream : IDisposable
  {
    IEnumerable<Topic> Topics { get; }
    IObservable<ProbeMessage> OnMessage { get; }
    IObservable<ProbeStreamProfileInfo> OnStateShanged { get; }
    IObservable<RuntimeError> OnError { get; }

    /// <summary>
    /// Opens the profile; completes once it is online (it waits while the device is not found),
    /// fails with the first error before that.
    /// </summary>
    Task Open(ProbeStreamProfileConfig config);

    /// <summary>
    /// Closes the profile (killed on the device when this stream made it); nothing when none is open.
    /// </summary>
    Task Close();
  }

  public static class ProbeStreamHelper
  {
    /// <summary>
    /// The probe stream of the device at <paramref name="path"/>, whose description is
    /// <paramref name="vid"/>.
    /// </summary>
    public static Task<IProbeStream> GetProbeStream(IUrbHost host, string path, int vid)
    {
      var net = host.IoC.Resolve<IUddbNetService>();
      return NetThread.RunAsync<IProbeStream>(net, () => new ProbeStream(net, path, vid));
    }
  }

  public class ProbeStream : IProbeStream
  {
    /// <summary>
    /// One probe service per net: its host is the net's master hub, and it holds every probe device
    /// the streams of that net use.
    /// </summary>
    private static readonly ConditionalWeakTable<iVirtualNet, ProbeService> Services = new ConditionalWeakTable<iVirtualNet, ProbeService>();

    public const int RecoveryTimeout = 10000;
    public const int SearchTimeout = 5000;
    public const int PingTimeout = 15000;

    private readonly IUddbNetService _net;
    private readonly iProbeDevice _device;
    private readonly Subject<ProbeMessage> _messages = new Subject<ProbeMessage>();
    private readonly Subject<ProbeStreamProfileInfo> _states = new Subject<ProbeStreamProfileInfo>();
    private readonly Subject<RuntimeError> _errors = new Subject<RuntimeError>();
    private ProfileKeeper _keeper;
    private TaskCompletionSource<bool> _opening;
    private DateTime _openedAt;
    private bool _ignoreHistory;

    public ProbeStream(IUddbNetService net, string path, int vid)
    {
      _net = net ?? throw new ArgumentNullException(nameof(net));
      var description = net.ProbeLibrary.getDevice(vid);
      if (description == null)
        throw new InvalidOperationException(string.Format("No probe description of the device {0} (VID {1})", path, vid));
      Topics = description.Topics.Items.OrderBy(t => t.ID).ToArray();
      var service = Services.GetValue(net.Net, n => new ProbeService(n, net.ProbeLibrary, new NetPath()));
      var netPath = new NetPath(path);
      _device = service.getDevice(netPath);
      if (_device == null)
      {
        _device = service.addDevice(netPath, vid);
        _device.ConnectionTime = SearchTimeout;
      }
      net.Net.onTick += tick;
    }

    public IEnumerable<Topic> Topics { get; }
    public IObservable<ProbeMessage> OnMessage => _messages;
    public IObservable<ProbeStreamProfileInfo> OnStateShanged => _states;
    public IObservable<RuntimeError> OnError => _errors;

    public Task Open(ProbeStreamProfileConfig config)
    {
      return NetThread.RunAsync(_net, () =>
      {
        close();
        uint topics = 0;
        foreach (var id in config.TopicsIDS ?? Enumerable.Empty<int>())
          topics |= 1U << id;
        var cfg = new ProbeDriver.ProfileConfig { policy = (ProbeDriver.eAirPolicy)config.Policy, topics = topics };
        cfg.flags.setReplaceOldMessage(config.ReplaceOldMessage);
        _ignoreHistory = config.IgnoreHistory;
        _openedAt = DateTime.Now;
        var keeper = new ProfileKeeper(new GeneralProfileWizard(_device, config.ProfileName, cfg,
          ProbeDriver.TranslaterConfig.makeMail(), (uint)config.Password))
        {
          AutoRecover = true,
          RecoveryTimeout = RecoveryTimeout,
          ProfilePingTimeout = PingTimeout
        };
        keeper.onMessage += keeper_onMessage;
        keeper.onException += keeper_onException;
        keeper.onStateChanged += keeper_onStateChanged;
        _opening = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        _keeper = keeper;
        // The keeper starts offline and opens the profile once the device is found online.
        _states.OnNext(new ProbeStreamProfileInfo { ConnectionState = keeper.State });
        return _opening.Task;
      }).Unwrap();
    }

    public Task Close()
    {
      return NetThread.RunAsync(_net, close);
    }

    private void close()
    {
      var keeper = _keeper;
      if (keeper == null)
        return;
      _keeper = null;
      keeper.onMessage -= keeper_onMessage;
      keeper.onException -= keeper_onException;
      keeper.onStateChanged -= keeper_onStateChanged;
      keeper.Dispose();
      _opening?.TrySetCanceled();
      _opening = null;
      _states.OnNext(new ProbeStreamProfileInfo { ConnectionState = ProfileKeeper.eState.Offline });
    }

    private void tick(int dt)
    {
      _keeper?.tick(dt);
    }

    private void keeper_onStateChanged(ProfileKeeper keeper)
    {
      _states.OnNext(new ProbeStreamProfileInfo { ConnectionState = keeper.State, ProfileHandle = keeper.Profile?.Handle });
      if (keeper.State == ProfileKeeper.eState.Online)
        _opening?.TrySetResult(true);
    }

    private void keeper_onException(iProfile profile, ProfileRuntimeException e)
    {
      _errors.OnNext(new RuntimeError(e));
      // An error before the profile first came online fails the open; the keeper stops.
      var opening = _opening;
      if (opening != null && !opening.Task.IsCompleted)
      {
        _opening = null;
        close();
        opening.TrySetException(e);
      }
    }

    private void keeper_onMessage(iProfile profile, iMessage message)
    {
      if (_ignoreHistory && message.Time != null && message.Time.AbsoluteTime && message.Time.Time < _openedAt)
        return;
      _messages.OnNext(new ProbeMessage(message));
    }

    public void Dispose()
    {
      NetThread.Invoke(_net, () =>
      {
        close();
        _net.Net.onTick -= tick;
        return true;
      });
      _messages.OnCompleted();
      _states.OnCompleted();
      _errors.OnCompleted();
    }
  }
}
