using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Net.Services.Rcu;
using Tormeno.Net.Desc;

namespace Net.Services.CDMEv21
{
  /// <summary>
  /// Whether a limit raises an alarm; the tool's files name the two values Disabled/Enabled and
  /// alarmEnabledFalse/alarmEnabledTrue.
  /// </summary>
  public enum CDMEv21AlarmEnabledEnum
  {
    Disabled = 0, alarmEnabledFalse = Disabled,
    Enabled = 1, alarmEnabledTrue = Enabled
  }

  /// <summary>
  /// Rating of one measured value of the transponder.
  /// </summary>
  public enum RatingEnum
  {
    NotPresent = 0,
    Ok = 1,
    Warning = 2,
    Error = 3,
    ErrorOff = 4,
    Unknown = 5
  }

  public enum ShowValueEnum
  {
    Hide = 0,
    Show = 1
  }

  /// <summary>
  /// Limits of one DME parameter (items up, down, mid, warningPercent, alarmEnable).
  /// </summary>
  public class DmeBounds : UrbStruct
  {
    public DmeBounds(Instance instance) : base(instance) { }

    public decimal Up { get => (decimal)GetDouble("up"); set => SetDouble("up", (double)value); }
    public decimal Down { get => (decimal)GetDouble("down"); set => SetDouble("down", (double)value); }
    public decimal Mid { get => (decimal)GetDouble("mid"); set => SetDouble("mid", (double)value); }
    public int WarningPercent { get => (int)GetLong("warningPercent"); set => SetLong("warningPercent", value); }
    public CDMEv21AlarmEnabledEnum AlarmEnable { get => GetEnum<CDMEv21AlarmEnabledEnum>("alarmEnable"); set => SetEnum("alarmEnable", value); }
  }

  /// <summary>
  /// Current value and statistics of one DME parameter (items current, min, max, enabled).
  /// </summary>
  public class DmeStat : UrbStruct
  {
    public DmeStat(Instance instance) : base(instance) { }

    public decimal Current => (decimal)GetDouble("current");
    public decimal Min => (decimal)GetDouble("min");
    public decimal Max => (decimal)GetDouble("max");
    public bool IsEnabled => GetLong("enabled") != 0;
  }

  public class ImpulseValue : UrbStruct
  {
    public ImpulseValue(Instance instance) : base(instance) { }

    public double Cur => GetDouble("cur");
    public RatingEnum Rank => GetEnum<RatingEnum>("rank");

    /// <summary>
    /// The measurement as statistics of one value: current, lowest and highest are the same; it
    /// is shown unless the kit has no such measurement.
    /// </summary>
    public decimal Current => (decimal)Cur;
    public decimal Min => Current;
    public decimal Max => Current;
    public bool IsEnabled => Rank != RatingEnum.NotPresent;
  }

  /// <summary>
  /// Limits of the transmitter parameters (items per DmeV21TransmitParam).
  /// </summary>
  public class CDMEv21TransmitterBound : UrbStruct
  {
    public CDMEv21TransmitterBound(Instance instance) : base(instance) { }
    public DmeBounds Get(Enum param) => new DmeBounds(Item(param.ToString()));
  }

  /// <summary>
  /// Limits of the pulse parameters (items per DmeV21ImpulseParam).
  /// </summary>
  public class CDMEv21ModulatorBound : UrbStruct
  {
    public CDMEv21ModulatorBound(Instance instance) : base(instance) { }
    public DmeBounds Get(Enum param) => new DmeBounds(Item(param.ToString()));
  }

  /// <summary>
  /// Limits of one receiver sensitivity level: its reply delay and its efficiency.
  /// </summary>
  public class CDMEv21ReceiverSens : UrbStruct
  {
    public CDMEv21ReceiverSens(Instance instance) : base(instance) { }
    public DmeBounds Delay => new DmeBounds(Item("delay"));
    public DmeBounds Efficiency => new DmeBounds(Item("efficiency"));
  }

  public class TransmitterStat : UrbStruct
  {
    public TransmitterStat(Instance instance) : base(instance) { }
    public DmeStat Get(Enum param) => new DmeStat(Item(param.ToString()));
  }

  public class ImpulseStat : UrbStruct
  {
    public ImpulseStat(Instance instance) : base(instance) { }
    public ImpulseValue Width => new ImpulseValue(Item("width"));
    public ImpulseValue Rise => new ImpulseValue(Item("rise"));
    public ImpulseValue Fall => new ImpulseValue(Item("fall"));
    public ImpulseValue Span => new ImpulseValue(Item("span"));
  }

  /// <summary>
  /// Telemetry of one receiver sensitivity level: the attenuation it is measured at, whether it is
  /// shown, its delay and efficiency.
  /// </summary>
  public class ReceiverSensStat : UrbStruct
  {
    public ReceiverSensStat(Instance instance) : base(instance) { }
    public double AttenFactor => GetDouble("attenFactor");
    public ShowValueEnum Show => GetEnum<ShowValueEnum>("show");
    public DmeStat Delay => new DmeStat(Item("delay"));
    public DmeStat Efficiency => new DmeStat(Item("efficiency"));
  }
}

namespace Net.Services.CfgDmeV21
{
  public enum DmeV21TransmitParam { Power, Frequency, Vswr }

  public enum DmeV21ImpulseParam { Width, Rise, Fall, Span }

  /// <summary>
  /// Receiver levels (list indexes) for the reply delay.
  /// </summary>
  public enum DmeV21RecieverDelayParam { Level1, Level2, Level3, Level4, Level5, Level6 }

  public enum DmeV21RecieverEfficiencyParam { Level1, Level2, Level3, Level4, Level5, Level6 }

  public static class DmeV21ParamExtensions
  {
    public static string GetFormatString(this DmeV21RecieverDelayParam p) => "F2";
    public static string GetFormatString(this DmeV21RecieverEfficiencyParam p) => "F1";
  }
}

namespace Net.Services.Beacons
{
  using Net.Services.CDMEv21;
  using Net.Services.CfgDmeV21;

  /// <summary>
  /// Kits of the DME: the transponder kits, and their receivers and gain controls by the same
  /// kit number.
  /// </summary>
  public enum DmeV21KitEnum { Kit1, Kit2, Rx1, Rx2, Aru1, Aru2 }

  public static class DmeV21KitEnumExtensions
  {
    public static string GetDisplayName(this DmeV21KitEnum kit) => BeaconTexts.Name(kit);

    /// <summary>
    /// 1 or 2: the kit the value belongs to.
    /// </summary>
    public static int KitNumber(this DmeV21KitEnum kit) => (int)kit % 2 + 1;
  }

  public class CdmePair : KitPair
  {
    public CdmePair(UrbChannel channel) : base(channel, "Cdme") { }
  }

  public interface IDmeV2M1 : IBeacon
  {
    CfgDriver Cfg { get; }
    CdmePair Cdme { get; }
    Task<IReadOnlyList<ReceiverSensStat>> GetRecieverRtt(DmeV21KitEnum kit);
    Task<IReadOnlyList<CDMEv21ReceiverSens>> GetReceiverConfiguration(DmeV21KitEnum kit);
  }

  /// <summary>
  /// DME v2.1: records "txBound", "pulseBound", "rxSens" and telemetry "txStat", "pulseStat",
  /// "rxStat" + kit number; the receiver records are arrays of levels.
  /// </summary>
  public class DmeV2M1Driver : BeaconBase, IDmeV2M1
  {
    public DmeV2M1Driver(IUddbNetService net, string path, int vid) : base(net, path, vid)
    {
      Cfg = new CfgDriver(Channel);
      Cdme = new CdmePair(Channel);
    }

    public CfgDriver Cfg { get; }
    public CdmePair Cdme { get; }

    public async Task<T> GetRecord<T>(string kind, DmeV21KitEnum kit, Func<Instance, T> wrap) => wrap(await Cfg.Read(kind + kit.KitNumber()).ConfigureAwait(false));
    public Task SetRecord(string kind, DmeV21KitEnum kit, Instance value) => Cfg.Write(kind + kit.KitNumber(), value);
    public Task<T> GetTelemetry<T>(string kind, DmeV21KitEnum kit, Func<Instance, T> wrap) => Read(kind + kit.KitNumber(), wrap);

    public static IReadOnlyList<T> Items<T>(Instance array, Func<Instance, T> wrap)
    {
      return Enumerable.Range(0, array.ItemsCount).Select(i => wrap(array.getItem(i))).ToList();
    }

    public Task<IReadOnlyList<ReceiverSensStat>> GetRecieverRtt(DmeV21KitEnum kit) => GetTelemetry("rxStat", kit, a => Items(a, i => new ReceiverSensStat(i)));

    private readonly Dictionary<int, Instance> _rxSens = new Dictionary<int, Instance>();

    public async Task<IReadOnlyList<CDMEv21ReceiverSens>> GetReceiverConfiguration(DmeV21KitEnum kit)
    {
      var a = await Cfg.Read("rxSens" + kit.KitNumber()).ConfigureAwait(false);
      _rxSens[kit.KitNumber()] = a;
      return Items(a, i => new CDMEv21ReceiverSens(i));
    }

    /// <summary>
    /// Writes the levels back into the record they were read from.
    /// </summary>
    public async Task SetReceiverConfiguration(DmeV21KitEnum kit, IReadOnlyList<CDMEv21ReceiverSens> data)
    {
      Instance a;
      if (!_rxSens.TryGetValue(kit.KitNumber(), out a))
        a = await Cfg.Read("rxSens" + kit.KitNumber()).ConfigureAwait(false);
      for (var i = 0; i < data.Count; i++)
        if (!ReferenceEquals(a.getItem(i), data[i].GetInstance()))
          a.getItem(i).copyFrom(data[i].GetInstance());
      await Cfg.Write("rxSens" + kit.KitNumber(), a).ConfigureAwait(false);
    }
  }

  public static class DmeV2M1Helper
  {
    public static Task<IDmeV2M1> GetDmeV2M1(IUrbHost host, string path)
    {
      var net = host.IoC.Resolve<IUddbNetService>();
      return Task.FromResult<IDmeV2M1>(new DmeV2M1Driver(net, path, BeaconBase.GetVid(host, path)));
    }

    private static DmeV2M1Driver D(IDmeV2M1 dme) => (DmeV2M1Driver)dme;

    public static Task<CDMEv21TransmitterBound> GetTransmitConfiguration(IDmeV2M1 dme, DmeV21KitEnum kit) => D(dme).GetRecord("txBound", kit, i => new CDMEv21TransmitterBound(i));
    public static Task SetTransmitConfiguration(IDmeV2M1 dme, DmeV21KitEnum kit, CDMEv21TransmitterBound data) => D(dme).SetRecord("txBound", kit, data.GetInstance());
    public static Task<CDMEv21ModulatorBound> GetImpulseConfiguration(IDmeV2M1 dme, DmeV21KitEnum kit) => D(dme).GetRecord("pulseBound", kit, i => new CDMEv21ModulatorBound(i));
    public static Task SetImpulseConfiguration(IDmeV2M1 dme, DmeV21KitEnum kit, CDMEv21ModulatorBound data) => D(dme).SetRecord("pulseBound", kit, data.GetInstance());
    public static Task<IReadOnlyList<CDMEv21ReceiverSens>> GetReceiverConfiguration(IDmeV2M1 dme, DmeV21KitEnum kit) => dme.GetReceiverConfiguration(kit);
    public static Task SetReceiverConfiguration(IDmeV2M1 dme, DmeV21KitEnum kit, IReadOnlyList<CDMEv21ReceiverSens> data) => D(dme).SetReceiverConfiguration(kit, data);
    public static Task<TransmitterStat> GetTransmitRtt(IDmeV2M1 dme, DmeV21KitEnum kit) => D(dme).GetTelemetry("txStat", kit, i => new TransmitterStat(i));
    public static Task<ImpulseStat> GetImpulseRtt(IDmeV2M1 dme, DmeV21KitEnum kit) => D(dme).GetTelemetry("pulseStat", kit, i => new ImpulseStat(i));
    public static Task<IReadOnlyList<ReceiverSensStat>> GetRecieverRtt(IDmeV2M1 dme, DmeV21KitEnum kit) => dme.GetRecieverRtt(kit);

    /// <summary>
    /// The sampled envelope of the kit's reply pulse pair (record "pulseShape" + kit: its points).
    /// </summary>
    public static Task<IReadOnlyList<double>> GetShapeRtt(IDmeV2M1 dme, DmeV21KitEnum kit) => D(dme).GetTelemetry("pulseShape", kit, a => DmeV2M1Driver.Items(a, i => i.AsDouble()));

    public static DmeBounds GetConfiguration(CDMEv21TransmitterBound cfg, DmeV21TransmitParam p) => cfg.Get(p);
    public static DmeBounds GetConfiguration(CDMEv21ModulatorBound cfg, DmeV21ImpulseParam p) => cfg.Get(p);
    public static DmeBounds GetConfiguration(IReadOnlyList<CDMEv21ReceiverSens> cfg, DmeV21RecieverDelayParam p) => cfg[(int)p].Delay;
    public static DmeBounds GetConfiguration(IReadOnlyList<CDMEv21ReceiverSens> cfg, DmeV21RecieverEfficiencyParam p) => cfg[(int)p].Efficiency;

    public static DmeStat GetStatistic(TransmitterStat rtt, DmeV21TransmitParam p) => rtt.Get(p);
    public static DmeStat GetStatistic(TransmitterStat rtt, int p) => rtt.Get((DmeV21TransmitParam)p);
    public static ImpulseValue GetStatistic(ImpulseStat rtt, DmeV21ImpulseParam p)
    {
      switch (p)
      {
        case DmeV21ImpulseParam.Width: return rtt.Width;
        case DmeV21ImpulseParam.Rise: return rtt.Rise;
        case DmeV21ImpulseParam.Fall: return rtt.Fall;
        default: return rtt.Span;
      }
    }
    public static DmeStat GetStatistic(IReadOnlyList<ReceiverSensStat> rtt, DmeV21RecieverDelayParam p) => rtt[(int)p].Delay;
    public static DmeStat GetStatistic(IReadOnlyList<ReceiverSensStat> rtt, DmeV21RecieverEfficiencyParam p) => rtt[(int)p].Efficiency;

    /// <summary>
    /// The status of the kit the value belongs to.
    /// </summary>
    public static KitStatus GetKitState(ComplexStatus status, DmeV21KitEnum kit) => kit.KitNumber() == 1 ? status.Kit1 : status.Kit2;

    public static string GetDisplayName(Enum value) => BeaconTexts.Name(value);
    public static string GetDisplayUnits(Enum value) => BeaconTexts.Units(value);
    public static string GetFormatString(Enum value) => BeaconTexts.Format(value);
  }
}
