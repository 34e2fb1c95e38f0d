using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using CommonKit;
using Net.Services.Rcu;
using Tormeno.Net;
using Tormeno.Net.Desc;

namespace Net.Services.Beacons
{
  /// <summary>
  /// A stream that also holds its latest value.
  /// </summary>
  public class ValueObservable<T> : IObservable<T>, IDisposable
  {
    private readonly BehaviorSubject<T> _subject;

    public ValueObservable(T initial)
    {
      _subject = new BehaviorSubject<T>(initial);
    }

    public T Value => _subject.Value;

    internal void Push(T value) => _subject.OnNext(value);

    public IDisposable Subscribe(IObserver<T> observer) => _subject.Subscribe(observer);

    public void Dispose() => _subject.Dispose();
  }

  /// <summary>
  /// A beacon complex: its RCU_C status and control, its kits' work time, and the requests its
  /// driver sends.
  /// </summary>
  public interface IBeacon : IDisposable
  {
    string DevicePath { get; }

    IObservable<UrbAction> OnAction { get; }

    ValueObservable<Sample<ComplexStatus>> ComplexStatus { get; }

    IObservable<ConnectionState> Connection { get; }

    IRcuCDriver Rcu { get; }

    IKitStatisticControl KitStatistic { get; }
  }

  /// <summary>
  /// A write of one configuration record through the driver: which, and its value before and after.
  /// </summary>
  public class CfgRecordAction
  {
    public CfgRecordAction(string devicePath, string record, string oldValue, string newValue)
    {
      DevicePath = devicePath;
      Record = record;
      OldValue = oldValue;
      NewValue = newValue;
    }

    public string DevicePath { get; }
    public string Record { get; }
    public string OldValue { get; }
    public string NewValue { get; }
  }

  public interface ICfgBaseInterface
  {
    IObservable<CfgRecordAction> OnRecordAction { get; }
  }

  /// <summary>
  /// The configuration store (CFG) of a beacon: written records take effect on Apply, Rollback
  /// drops them.
  /// </summary>
  public interface ICfgDriver
  {
    ICfgBaseInterface BaseInterface { get; }

    Task Apply();

    Task Rollback();
  }

  /// <summary>
  /// CFG apply/rollback of the device; the configuration records are the device's own
  /// properties, written by <see cref="Write"/>, each write reported on OnRecordAction.
  /// </summary>
  public class CfgDriver : ICfgDriver, ICfgBaseInterface
  {
    public static readonly int CfgIfc = WellKnownStuff.getInterfaceID(WellKnownInterface.Cfg);
    public static readonly int PrivateIfc = WellKnownStuff.getInterfaceID(WellKnownInterface.device);

    private readonly Subject<CfgRecordAction> _records = new Subject<CfgRecordAction>();

    public CfgDriver(UrbChannel channel)
    {
      Channel = channel;
    }

    protected UrbChannel Channel { get; }

    public ICfgBaseInterface BaseInterface => this;

    public IObservable<CfgRecordAction> OnRecordAction => _records;

    public Task Apply() => Result("apply");

    public Task Rollback() => Result("rollback");

    private async Task Result(string method)
    {
      var rc = (await Channel.Call(CfgIfc, method, null).ConfigureAwait(false)).AsLong();
      if (rc != 0)
        throw new UrbActionException(Channel.DevicePath, "CFG." + method, UrbActionState.DeviceError, "result " + rc);
    }

    public Task<Instance> Read(string record)
    {
      return Channel.Get(PrivateIfc, record);
    }

    /// <summary>
    /// Writes the record; the value it held before is read first for the record action.
    /// </summary>
    public async Task Write(string record, Instance value)
    {
      var old = await Channel.Get(PrivateIfc, record).ConfigureAwait(false);
      await Channel.Set(PrivateIfc, record, value).ConfigureAwait(false);
      _records.OnNext(new CfgRecordAction(Channel.DevicePath, record, Render(old), Render(value)));
    }

    private static string Render(Instance i)
    {
      return i?.Text;
    }
  }

  /// <summary>
  /// One kit of a beacon's unit (modulator, monitor, transponder ...): its statistics are reset on
  /// the device by the private method resetStat(unit, kit, channel).
  /// </summary>
  public class KitUnit
  {
    private readonly UrbChannel _channel;

    public KitUnit(UrbChannel channel, string unit, int kit)
    {
      _channel = channel;
      Unit = unit;
      Kit = kit;
    }

    public string Unit { get; }
    public int Kit { get; }

    public Task ResetStat(int channel)
    {
      return _channel.Call(CfgDriver.PrivateIfc, "resetStat", a =>
      {
        a["unit"].Value = Unit;
        a["kit"].Value = Kit;
        a["channel"].Value = channel;
      });
    }

    public Task ResetStat() => ResetStat(0);
    public Task ResetStatistic() => ResetStat(0);
    public Task ResetAllStat() => ResetStat(0);
  }

  public class KitPair
  {
    public KitPair(UrbChannel channel, string unit)
    {
      Kit1 = new KitUnit(channel, unit, 1);
      Kit2 = new KitUnit(channel, unit, 2);
    }

    public KitUnit Kit1 { get; }
    public KitUnit Kit2 { get; }
  }

  /// <summary>
  /// What the beacon drivers share: the channel to the device, its RCU_C (status polled each
  /// second), the configuration store, and reads and writes of the device's own records.
  /// </summary>
  public abstract class BeaconBase : IBeacon
  {
    public static readonly TimeSpan StatusPeriod = TimeSpan.FromSeconds(1);

    private readonly CallbackSampler<ComplexStatus> _sampler;
    private readonly IDisposable _sampling;
    private readonly BehaviorSubject<ConnectionState> _connection = new BehaviorSubject<ConnectionState>(ConnectionState.Connecting);

    protected BeaconBase(IUddbNetService net, string path, int vid)
    {
      Channel = new UrbChannel(net, path, vid);
      var rcu = new RcuCDriver(Channel);
      Rcu = rcu;
      KitStatistic = rcu;
      ComplexStatus = new ValueObservable<Sample<ComplexStatus>>(new Sample<ComplexStatus>(new InvalidOperationException("no status yet")));
      _sampler = new CallbackSampler<ComplexStatus>(TimeSpan.Zero, StatusPeriod, () => Rcu.GetStatus());
      _sampling = _sampler.Subscribe(s =>
      {
        ComplexStatus.Push(s);
        _connection.OnNext(s.IsError ? ConnectionState.Disconnected : ConnectionState.Connected);
      });
    }

    protected UrbChannel Channel { get; }

    public string DevicePath => Channel.DevicePath;

    public IObservable<UrbAction> OnAction => Channel.OnAction;

    public ValueObservable<Sample<ComplexStatus>> ComplexStatus { get; }

    public IObservable<ConnectionState> Connection => _connection.DistinctUntilChanged();

    public IRcuCDriver Rcu { get; }

    public IKitStatisticControl KitStatistic { get; }

    /// <summary>
    /// When set, the telemetry is read only when a caller asks (the status still polls).
    /// </summary>
    public bool ManualUpdateUnitsMode { get; set; }

    /// <summary>
    /// The kit now on (1 or 2), or 0 when the complex is off or its status unknown.
    /// </summary>
    protected int ActiveKit
    {
      get
      {
        var s = ComplexStatus.Value;
        if (s == null || s.IsError || s.Value == null) return 0;
        if (s.Value.Kit1.State == KitStateEnum.On) return 1;
        if (s.Value.Kit2.State == KitStateEnum.On) return 2;
        return 0;
      }
    }

    protected Task<Instance> Read(string property) => Channel.Get(CfgDriver.PrivateIfc, property);

    protected async Task<T> Read<T>(string property, Func<Instance, T> wrap)
    {
      return wrap(await Read(property).ConfigureAwait(false));
    }

    public virtual void Dispose()
    {
      _sampling.Dispose();
      _sampler.Dispose();
      Channel.Dispose();
      _connection.OnCompleted();
    }

    /// <summary>
    /// The device's VID as the host's map knows it.
    /// </summary>
    public static int GetVid(IUrbHost host, string path)
    {
      var info = host.GetMap().GetDevice(path);
      if (info == null)
        throw new UrbActionException(path, "map", UrbActionState.Error, "no device at the path");
      return info.Vid;
    }
  }
}
