using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CommonKit;
using TELSAVEL.DM.DMS;
using TELSAVEL.DM.DMS.Nav;
using Tormeno.Net.Desc;

namespace Net.Services.DmV4
{
  // The enums below carry the values the DMS packs into its diagnostic arguments (DMS.dev
  // GroupArg/ObjectArg/NavComplexArg, 001 dm_model getArg). Callers written against different
  // generations of the names use the aliases: each alias equals the wire value it stands for.

  /// <summary>Object state (030 ComplexState.eComplexState: Off, On, On1Action, On2Action, OffAction).</summary>
  public enum EComplexStateEnum
  {
    Off = 0, CT_OFF = Off,
    On = 1, On1 = On, OnOrBy1Kit = On, CT_ON = On,
    On1Action = 2, TurningON1 = On1Action, TurningOn1 = On1Action, CT_SWITCHING_1 = On1Action,
    On2Action = 3, TurningON2 = On2Action, TurningOn2 = On2Action, CT_SWITCHING_2 = On2Action,
    OffAction = 4, Turning_off = OffAction, TurningOff = OffAction, CT_TURNING_OFF = OffAction,
    None = 7
  }

  /// <summary>DM rating (030 DMRating.eDMRating: Norm, Warn, Unknown, Alarm).</summary>
  public enum EDMRatingEnum
  {
    Ok = 0, None = Ok, NORMAL = Ok,
    Warning = 1, WARNING = Warning,
    NotConnected = 2, ServiceRequired = NotConnected, UNDEFINED = NotConnected,
    Fault = 3, Alarm = Fault, ERROR = Fault
  }

  /// <summary>Kit state (030 KitState.eKitState: Off, Active, Reserve); None: not known.</summary>
  public enum EKitStateEnum
  {
    Off = 0,
    On = 1, EKS_On = On,
    Reserve = 2,
    None = 3
  }

  /// <summary>Light barrier rating (001 eLightRating: Disabled, Norm, Warn, Alarm).</summary>
  public enum ELightRatingEnum
  {
    Off = 0, OffNormal = Off, Off__Normal = Off,
    AllRed = 1, OnNormal = AllRed, ON__Normal = AllRed,
    Error = 2, OnHigherMax = Error, ON__Error = Error,
    NoLight = 3, OffLowerMin = NoLight, Off__Error = NoLight
  }

  /// <summary>Link state (030 LinkState.eLinkState: Offline, Online, Degradation).</summary>
  public enum ELinkStateEnum
  {
    Offline = 0, NoConnect = Offline, NotConnected = Offline, None = Offline,
    Online_OK = 1, NormalLinkQuality = Online_OK,
    Online_Error = 2, BadLinkQuality = Online_Error
  }

  /// <summary>Control mode bit (030 Mode.eMode &gt;&gt; 1: remote or service; local or debug).</summary>
  public enum EMode2Enum
  {
    RC = 0, Standart = RC,
    LC = 1, Microphonic = LC
  }

  /// <summary>Group control status (030 eControlStatus).</summary>
  public enum EGroupControlStatusEnum
  {
    object_control = 0, EC_OK = object_control,
    otherGroupByTimer = 1, EC_LockedByPolicy = otherGroupByTimer,
    startupTimeout = 2, EC_LockedByTimer = startupTimeout,
    severalGroupsIsActive = 3, EC_LockedByManyActivities = severalGroupsIsActive
  }

  /// <summary>Kit commands (030 RCU eCommand: Off, On1, On2).</summary>
  public enum EObjectCommandEnum
  {
    Off = 0, EobjOff = Off,
    On1 = 1, EobjOn1 = On1,
    On2 = 2, EobjOn2 = On2
  }

  /// <summary>Navigation complex and kit status (DMS NavComplexArg).</summary>
  public enum ENavComplexKitStatusEnum
  {
    ENavComplexKitOFF = 0,
    ENavComplexKitOK = 1,
    ENavComplexKitWarning = 2,
    ENavComplexKitFail = 3
  }

  /// <summary>State of an IP export (DMS IPReason: Ok, Offline, UnknownPort).</summary>
  public enum IPReasonEnum
  {
    Ok = 0,
    NotResponding = 1,
    NotAssigned = 2
  }

  /// <summary>
  /// Kind of a navigation complex: its kits, as the DMS configures it (001 NavComplexFatory: two
  /// direction finders or one controller with two kits report kits A and B, a single one kit A).
  /// The current problems name the same kinds Kit2cp, Compass and Nearfield.
  /// </summary>
  public enum eNavComplexType
  {
    KIT_A_KIT_B, Kit2cp = KIT_A_KIT_B,
    KIT_A, Compass = KIT_A,
    KIT_B, Nearfield = KIT_B
  }

  /// <summary>The status a value is shown with.</summary>
  public enum Dm734Status
  {
    Ok = 0, OK = Ok, Good = Ok, Success = Ok, Ready = Ok,
    Warning = 1, Attention = Warning,
    Error = 2, Failure = Error, Deny = Error,
    Unknown = 3, Undefined = Unknown
  }

  /// <summary>State of a group (DMS GroupArg).</summary>
  public class GroupArgs
  {
    public int Timer { get; set; }
    public bool Active { get; set; }
    public EGroupControlStatusEnum Control_status { get; set; }
    public bool On_key_enabled { get; set; }
    public bool Off_key_enabled { get; set; }
    public bool Unexpected_activity_in_group { get; set; }
  }

  /// <summary>State of a monitored object (DMS ObjectArg, 001 Object.getArg).</summary>
  public class ObjectArgs
  {
    public EDMRatingEnum Device_rank { get; set; }
    public EComplexStateEnum State { get; set; }
    public EMode2Enum Mode { get; set; }
    public ELinkStateEnum Link { get; set; }
    public EDMRatingEnum Kit1_rank { get; set; }
    public EKitStateEnum Kit1_state { get; set; }
    public EDMRatingEnum Kit2_rank { get; set; }
    public EKitStateEnum Kit2_state { get; set; }
    public bool Device_missed { get; set; }
    public bool Device_type_missmath { get; set; }
    public bool Enviroment_controller_missed { get; set; }
    public bool Env_valid { get; set; }
    public EDMRatingEnum Env_smoke_sensor { get; set; }
    public EDMRatingEnum Env_movement_sensor { get; set; }
    public EDMRatingEnum Env_AC1 { get; set; }
    public EDMRatingEnum Env_AC2 { get; set; }
    public ELightRatingEnum Env_light { get; set; }
    public EDMRatingEnum Env_temp_sensor { get; set; }
    public int Env_temp_value { get; set; }
    public EDMRatingEnum Sup1_ac_fail { get; set; }
    public EDMRatingEnum Sup1_24v_fail { get; set; }
    public EDMRatingEnum Sup1_battery_low { get; set; }
    public EDMRatingEnum Sup1_dc_low { get; set; }
    public EDMRatingEnum Sup2_ac_fail { get; set; }
    public EDMRatingEnum Sup2_24v_fail { get; set; }
    public EDMRatingEnum Sup2_battery_low { get; set; }
    public EDMRatingEnum Sup2_dc_low { get; set; }
  }

  /// <summary>
  /// State of a navigation complex (DMS NavComplexArg): its status and each kit's, with the
  /// description items they are read from. The complex is off when it works with no kit; a kit is
  /// off when it is not specified or its device is off, and fails on a link, device or rating fault.
  /// </summary>
  public class NavComplexReason
  {
    private readonly BitfieldInstance _arg;

    public NavComplexReason(BitfieldInstance arg)
    {
      _arg = arg;
    }

    public ENavComplexKitStatusEnum Complex_status => (eNavComplexKitStatus)Field("status") == eNavComplexKitStatus.Off
      ? ENavComplexKitStatusEnum.ENavComplexKitOFF : ENavComplexKitStatusEnum.ENavComplexKitOK;
    public ENavComplexKitStatusEnum Kit_a_status => KitStatus(Field("kit_a"));
    public ENavComplexKitStatusEnum Kit_b_status => KitStatus(Field("kit_b"));

    public Instance Complex_statusGetInstance() => _arg?.getItem("status");
    public Instance Kit_a_statusGetInstance() => _arg?.getItem("kit_a");
    public Instance Kit_b_statusGetInstance() => _arg?.getItem("kit_b");

    public iEntity Complex_statusItemProxyType() => Complex_statusGetInstance()?.Class as iEntity;
    public iEntity Kit_a_statusItemProxyType() => Kit_a_statusGetInstance()?.Class as iEntity;
    public iEntity Kit_b_statusItemProxyType() => Kit_b_statusGetInstance()?.Class as iEntity;

    private int Field(string name)
    {
      var item = _arg?.getItem(name) as IntegerInstance;
      return item == null ? 0 : (int)item.IntegerValue;
    }

    private static ENavComplexKitStatusEnum KitStatus(int state)
    {
      switch ((eNavKitState)state)
      {
        case eNavKitState.Ok: return ENavComplexKitStatusEnum.ENavComplexKitOK;
        case eNavKitState.NotSpecified:
        case eNavKitState.DeviceOff: return ENavComplexKitStatusEnum.ENavComplexKitOFF;
        default: return ENavComplexKitStatusEnum.ENavComplexKitFail;
      }
    }
  }

  /// <summary>A navigation complex of an object: its title, its kind and how its kit state reads.</summary>
  public class NavigationComplexConfig
  {
    public string Title { get; set; }
    public eNavComplexType Type { get; set; }
    public Func<NavComplexReason, string> KitStateTitle { get; set; } = _ => "Комплект";

    public KeyValuePair<ENavComplexKitStatusEnum, string> KitStateValue(NavComplexReason reason)
    {
      var kit = Type == eNavComplexType.KIT_B ? reason.Kit_b_status : reason.Kit_a_status;
      return new KeyValuePair<ENavComplexKitStatusEnum, string>(kit, Dm734V4.GetDisplayName(kit));
    }
  }

  /// <summary>An IP export of the DMS: its title, the groups it sends and its link state.</summary>
  public class Dm734Export
  {
    public string Title { get; set; }
    public IEnumerable<KeyValuePair<string, string>> Directions { get; set; }
    public IObservableValue<KeyValuePair<IPReasonEnum, string>> State { get; set; }
  }

  /// <summary>A history query: the DMS's queryHistory takes it as JSON (null members left out).</summary>
  public class HistoryQueryVer1
  {
    public DateTime? Begin { get; set; }
    public DateTime? End { get; set; }
    public string TextSearch { get; set; }
  }

  public class HistoryRecordEx
  {
    public DateTime DateTime { get; set; }
    public IDm734Group Group { get; set; }
    public IDm734Object Object { get; set; }
    public string Message { get; set; }
  }

  public class QueryResult<T>
  {
    public List<T> Items { get; set; } = new List<T>();
    public int Filtered { get; set; }
    public int All { get; set; }
  }

  public class TraceIdentityTitle
  {
    public string Title { get; set; }
  }

  public class TraceRecord
  {
    public DateTime Created { get; set; }
    public string User { get; set; }
    public string Text { get; set; }
    public TraceIdentityTitle Object { get; set; }
    public TraceIdentityTitle Subject { get; set; }
  }

  public interface ITraceQueryResult : IEnumerable<TraceRecord>
  {
    int All { get; }
    int Filtered { get; }
    Tormeno.Net.iExceptionLog<Exception> Exception { get; }

    /// <summary>Sends the records of the same query stored since this result, until disposed.</summary>
    IDisposable SubscribeWithAutoReply(IObserver<ITraceQueryResult> observer);
  }

  public interface IDm734ItemBase
  {
    int Id { get; }
    string DisplayName { get; }
    Task Control(EObjectCommandEnum cmd);
  }

  public interface IDm734Cluster
  {
    string DisplayName { get; }
    IEnumerable<IDm734Group> Groups { get; }
  }

  public interface IDm734Group : IDm734ItemBase
  {
    string Name { get; }
    IDm734Cluster Parent { get; }
    IEnumerable<IDm734Object> Items { get; }
    IObservableValue<GroupArgs> State { get; }
    IObservableValue<Dm734Status> Status { get; }
  }

  public interface IDm734Object : IDm734ItemBase
  {
    string Name { get; }
    IDm734Group Parent { get; }
    IObservableValue<ObjectArgs> State { get; }
    IObservableValue<Dm734Status> Status { get; }
    NavigationComplexConfig ComplexConfig { get; }
    IObservableValue<NavComplexReason> NavigationComplexState { get; }
  }

  public interface IDmV4 : IDisposable
  {
    string AirportName { get; }
    IEnumerable<IDm734Cluster> Clusters { get; }
    IDm734Cluster DefaultCluster { get; }
    IObservableValue<bool> IsConnected { get; }
    IReadOnlyList<Dm734Export> IP { get; }
    Task<QueryResult<HistoryRecordEx>> QueryHistory(HistoryQueryVer1 query, int skip, int take);
    Task<ITraceQueryResult> QueryTrace(TELSAVEL.DM.DMS.TraceQuery query, int skip, int take);
  }
}
