using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CommonKit;
using Tormeno.Net;
using Tormeno.Net.Desc;
using RCU = Tormeno.Net.Driver.RCU;

namespace Net.Services.Rcu
{
  /// <summary>
  /// State of the complex (RCU_C ComplexState, same order). The tool's files name the five states
  /// differently (one state, one switch case each, the rows read while the complex is on): those
  /// names are the same values.
  /// </summary>
  public enum ComplexStateEnum
  {
    Off = 0,
    On = 1, Run = On, Executed = On, Fllow = On, Normal = On, Working = On, Enabled = On, Ok = On,
    On1Action = 2, OnKit1 = On1Action, On1ToOn2 = On1Action,
    On2Action = 3, OnKit2 = On2Action, On2ToOn1 = On2Action,
    OffAction = 4, OnOrOff = OffAction
  }

  /// <summary>
  /// State of one kit (RCU_C KitState: off, active, reserve); Unknown when the status is not known.
  /// </summary>
  public enum KitStateEnum
  {
    NotPresent = 0,
    On = 1, Run1 = On,
    Reserve = 2,
    Unknown = 3
  }

  /// <summary>
  /// Rating of the complex or a kit: the worst of RCU_C's rating flags.
  /// </summary>
  public enum RatingEnum
  {
    U,
    Nrm, Ok = Nrm,
    Wrn, Warning = Wrn,
    RFail,
    Err
  }

  /// <summary>
  /// Control mode of the complex (RCU_C Mode, same order).
  /// </summary>
  public enum EModeEnum
  {
    RemoteEn = 0,
    Service = 1,
    LocalEn = 2,
    Debug = 3
  }

  /// <summary>
  /// Whether the complex has a reserve kit.
  /// </summary>
  public enum EReserveCapsEnum
  {
    Empty,
    Single, One = Single,
    Double
  }

  public class KitStatus
  {
    public KitStateEnum State { get; set; }
    public RatingEnum Rating { get; set; }
  }

  public class SupplyState
  {
    public bool SsValid { get; set; }
    public bool SsACFail { get; set; }
    public bool SsBatteryLow { get; set; }
    public bool SsDCLow { get; set; }
    public bool Ss24V { get; set; }
  }

  public class EnviromentStatus
  {
    public bool EsACFail1 { get; set; }
    public bool EsACFail2 { get; set; }
    public bool EsSmokeSensor { get; set; }
    public bool EsMovementSensor { get; set; }
    public bool EsLightBarrierEnable { get; set; }
    public bool EsLightBarrierFailed { get; set; }
  }

  public class Enviroment
  {
    public int Valid { get; set; }
    public int Temperature { get; set; }
    public EnviromentStatus Status { get; set; } = new EnviromentStatus();
  }

  /// <summary>
  /// The status of a complex as its RCU_C reports it, read through 030's
  /// <see cref="RCU.ComplexStatus"/>.
  /// </summary>
  public class ComplexStatus
  {
    public RatingEnum Rating { get; set; }
    public ComplexStateEnum State { get; set; }
    public EModeEnum Mode { get; set; }
    public KitStatus Kit1 { get; set; } = new KitStatus();
    public KitStatus Kit2 { get; set; } = new KitStatus();
    public bool RemoteControl { get; set; }
    public SupplyState Supply1 { get; set; } = new SupplyState();
    public SupplyState Supply2 { get; set; } = new SupplyState();
    public Enviroment Env { get; set; } = new Enviroment();

    public static ComplexStatus FromInstance(Instance status)
    {
      var s = new RCU.ComplexStatus();
      if (!s.update(status))
        return null;
      return new ComplexStatus
      {
        Rating = Rate(s.rating),
        State = (ComplexStateEnum)(int)s.state,
        Mode = (EModeEnum)(int)s.mode,
        Kit1 = new KitStatus { State = (KitStateEnum)(int)s.kit1.state, Rating = Rate(s.kit1.rating) },
        Kit2 = new KitStatus { State = (KitStateEnum)(int)s.kit2.state, Rating = Rate(s.kit2.rating) },
        RemoteControl = s.RC,
        Supply1 = Supply(s.supply1),
        Supply2 = Supply(s.supply2),
        Env = new Enviroment
        {
          Valid = s.env.valid ? 1 : 0,
          Temperature = s.env.temperature,
          Status = new EnviromentStatus
          {
            EsACFail1 = s.env.status.HasFlag(RCU.ComplexStatus.EnviromentStatus.ACFail1),
            EsACFail2 = s.env.status.HasFlag(RCU.ComplexStatus.EnviromentStatus.ACFail2),
            EsSmokeSensor = s.env.status.HasFlag(RCU.ComplexStatus.EnviromentStatus.SmokeSensor),
            EsMovementSensor = s.env.status.HasFlag(RCU.ComplexStatus.EnviromentStatus.MovementSensor),
            EsLightBarrierEnable = s.env.status.HasFlag(RCU.ComplexStatus.EnviromentStatus.LightBarrierEnable),
            EsLightBarrierFailed = s.env.status.HasFlag(RCU.ComplexStatus.EnviromentStatus.LightBarrierFailed)
          }
        }
      };
    }

    /// <summary>
    /// The worst flag set: alarm, fail, warning, ok; none is unknown.
    /// </summary>
    public static RatingEnum Rate(RCU.ComplexStatus.eRating r)
    {
      if (r.HasFlag(RCU.ComplexStatus.eRating.Alarm)) return RatingEnum.Err;
      if (r.HasFlag(RCU.ComplexStatus.eRating.Fail)) return RatingEnum.RFail;
      if (r.HasFlag(RCU.ComplexStatus.eRating.Warning)) return RatingEnum.Wrn;
      if (r.HasFlag(RCU.ComplexStatus.eRating.Ok)) return RatingEnum.Nrm;
      return RatingEnum.U;
    }

    private static SupplyState Supply(RCU.ComplexStatus.SupplyState s)
    {
      return new SupplyState
      {
        SsValid = s.HasFlag(RCU.ComplexStatus.SupplyState.Valid),
        SsACFail = s.HasFlag(RCU.ComplexStatus.SupplyState.ACFail),
        SsBatteryLow = s.HasFlag(RCU.ComplexStatus.SupplyState.BatteryLow),
        SsDCLow = s.HasFlag(RCU.ComplexStatus.SupplyState.DCLow),
        Ss24V = s.HasFlag(RCU.ComplexStatus.SupplyState.s24V)
      };
    }
  }

  /// <summary>
  /// What the complex is built of: one kit, or two (the second in reserve).
  /// </summary>
  public class Card
  {
    public Card(EReserveCapsEnum kits)
    {
      Kits = kits;
    }

    public EReserveCapsEnum Kits { get; }
  }

  /// <summary>
  /// Work time of the two kits.
  /// </summary>
  public class KitStat
  {
    public KitStat(TimeSpan kit1, TimeSpan kit2)
    {
      Kit1 = kit1;
      Kit2 = kit2;
    }

    public TimeSpan Kit1 { get; }
    public TimeSpan Kit2 { get; }
  }

  /// <summary>
  /// The remote control unit (RCU_C) of a beacon complex.
  /// </summary>
  public interface IRcuCDriver
  {
    string DevicePath { get; }

    Task<ComplexStatus> GetStatus();

    Task<Card> GetCard();

    /// <summary>
    /// Sends RCU_C.control; fails when the device refuses the command.
    /// </summary>
    Task Control(RCU.eCommand command);
  }

  /// <summary>
  /// Work-time counters of the kits of a complex.
  /// </summary>
  public interface IKitStatisticControl
  {
    string DevicePath { get; }

    Task<KitStat> GetKitStat();

    Task SetKitStat(KitStat stat);
  }

  public static class RcuCDriverHelper
  {
    public static Task ControlOn1(IRcuCDriver rcu)
    {
      return rcu.Control(RCU.eCommand.On1);
    }

    public static Task ControlOn2(IRcuCDriver rcu)
    {
      return rcu.Control(RCU.eCommand.On2);
    }

    public static Task ControlOff(IRcuCDriver rcu)
    {
      return rcu.Control(RCU.eCommand.Off);
    }
  }

  /// <summary>
  /// RCU_C of a device over the channel: "Status", "control", and the card from the complex's
  /// kit count (the private property "kitCount": 1 or 2) and the work-time counters ("kitStat",
  /// seconds of each kit).
  /// </summary>
  public class RcuCDriver : IRcuCDriver, IKitStatisticControl
  {
    public static readonly int RcuIfc = WellKnownStuff.getInterfaceID(WellKnownInterface.RCU_C);
    public static readonly int PrivateIfc = WellKnownStuff.getInterfaceID(WellKnownInterface.device);

    private readonly UrbChannel _channel;

    public RcuCDriver(UrbChannel channel)
    {
      _channel = channel ?? throw new ArgumentNullException(nameof(channel));
    }

    public string DevicePath => _channel.DevicePath;

    public async Task<ComplexStatus> GetStatus()
    {
      return ComplexStatus.FromInstance(await _channel.Get(RcuIfc, "Status").ConfigureAwait(false));
    }

    public async Task<Card> GetCard()
    {
      var count = (await _channel.Get(PrivateIfc, "kitCount").ConfigureAwait(false)).AsLong();
      return new Card(count >= 2 ? EReserveCapsEnum.Single : EReserveCapsEnum.Empty);
    }

    public async Task Control(RCU.eCommand command)
    {
      var ret = await _channel.Call(RcuIfc, "control", a => a["cmd"].Value = (int)command).ConfigureAwait(false);
      if (ret.AsLong() != 1)
        throw new UrbActionException(DevicePath, "control " + command, UrbActionState.DeviceError, "refused");
    }

    public async Task<KitStat> GetKitStat()
    {
      var v = await _channel.Get(PrivateIfc, "kitStat").ConfigureAwait(false);
      return new KitStat(TimeSpan.FromSeconds(v.getItem("kit1").AsLong()), TimeSpan.FromSeconds(v.getItem("kit2").AsLong()));
    }

    public async Task SetKitStat(KitStat stat)
    {
      var v = await _channel.Get(PrivateIfc, "kitStat").ConfigureAwait(false);
      v.getItem("kit1").SetLong((long)stat.Kit1.TotalSeconds);
      v.getItem("kit2").SetLong((long)stat.Kit2.TotalSeconds);
      await _channel.Set(PrivateIfc, "kitStat", v).ConfigureAwait(false);
    }
  }
}
