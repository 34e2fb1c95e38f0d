/*
 * Defines wrappers over the field monitor's described records, the IFfmRev2 interface over them,
 * and FfmBeaconDriver, which implements that interface on a beacon path. Reads go through the base
 * class's Read(name), and the result is wrapped in a typed view whose setters change the wrapped
 * Instance in place. Writes send a whole instance to the record of the same name through a
 * CfgDriver built on the same Channel. Commands go through Channel.Call on the private interface.
 * A typical edit is therefore Get, change properties, then Set the same object. FfmBeaconHelper
 * builds the driver from the host's container and adds per-channel reads for the tools.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Tormeno.Net.Desc;

namespace Net.Services.FFMRev2
{
  /// <summary>
  /// Whether a limit raises an alarm; the tool's files name the two values Disable/Enable and Off/On.
  /// </summary>
  public enum AlarmEnabledEnum
  {
    /// <summary>
    /// Aliases share numbers, so Disable, Disabled and Off compare equal. GetEnum converts by
    /// number, so any of the three names reads back the same.
    /// </summary>
    Disabled = 0, Disable = Disabled, Off = Disabled,
    Enabled = 1, Enable = Enabled, On = Enabled
  }

  /// <summary>
  /// GetEnum uses Enum.ToObject, which accepts any number. A state outside 0..3 arrives as an
  /// unnamed AlarmStateEnum value instead of throwing.
  /// </summary>
  public enum AlarmStateEnum { Norm, Yellow, Red, Zero }

  /// <summary>
  /// Role of a monitor channel.
  /// </summary>
  public enum DeviceRoleEnum { Disable, Localizer, Glide, Marker }

  public enum CodePageEnum { Latin, Cyrillic }

  public enum FfmChannelsParamEnum { Mag, Ddm, Sdm }

  public enum EChannelEnum { CHANNEL1, CHANNEL2, CHANNEL3 }

  public enum EStateCommissioningEnum { IDLE, BUSY_COMMISSIONING, DONE, FAILED }

  public class ChannelRole : UrbStruct
  {
    public ChannelRole(Instance instance) : base(instance) { }

    /// <summary>
    /// GetLong goes through AsLong, so a real item is rounded to the nearest whole number here.
    /// </summary>
    public long Carr_freq { get => GetLong("carr_freq"); set => SetLong("carr_freq", value); }
    public DeviceRoleEnum Dev_role { get => GetEnum<DeviceRoleEnum>("dev_role"); set => SetEnum("dev_role", value); }
  }

  /// <summary>
  /// Frequencies and roles of the three monitor channels.
  /// </summary>
  public class SChannelsConfig : UrbStruct
  {
    public SChannelsConfig(Instance instance) : base(instance) { }

    /// <summary>
    /// Each access builds a fresh wrapper over the same item of this struct. Setting
    /// Channel1.Dev_role therefore changes the instance that SetChannelConfig later writes.
    /// </summary>
    public ChannelRole Channel1 => new ChannelRole(Item("channel1"));
    public ChannelRole Channel2 => new ChannelRole(Item("channel2"));
    public ChannelRole Channel3 => new ChannelRole(Item("channel3"));

    public SChannelsConfig Clone() => new SChannelsConfig(_instance.clone());
  }

  /// <summary>
  /// The Morse identification the monitor expects.
  /// </summary>
  public class SigIdConfig : UrbStruct
  {
    public SigIdConfig(Instance instance) : base(instance) { }

    /// <summary>
    /// The item's Value is cast to string, so a non-string value throws InvalidCastException and a
    /// null value reads as null.
    /// </summary>
    public string Code { get => (string)Item("code").Value; set => Item("code").Value = value; }
    public CodePageEnum Code_page { get => GetEnum<CodePageEnum>("code_page"); set => SetEnum("code_page", value); }
    public long Kam_min { get => GetLong("kam_min"); set => SetLong("kam_min", value); }
    public long Kam_max { get => GetLong("kam_max"); set => SetLong("kam_max", value); }
    public long Dot_duration { get => GetLong("dot_duration"); set => SetLong("dot_duration", value); }
    public long Dot_duration_tolerance { get => GetLong("dot_duration_tolerance"); set => SetLong("dot_duration_tolerance", value); }
    public long Dash_duration { get => GetLong("dash_duration"); set => SetLong("dash_duration", value); }
    public long Dash_duration_tolerance { get => GetLong("dash_duration_tolerance"); set => SetLong("dash_duration_tolerance", value); }
    public long Character_spacing_duration { get => GetLong("character_spacing_duration"); set => SetLong("character_spacing_duration", value); }
    public long Character_spacing_tolerance { get => GetLong("character_spacing_tolerance"); set => SetLong("character_spacing_tolerance", value); }
    public long Letter_spacing_duration { get => GetLong("letter_spacing_duration"); set => SetLong("letter_spacing_duration", value); }
    public long Letter_spacing_tolerance { get => GetLong("letter_spacing_tolerance"); set => SetLong("letter_spacing_tolerance", value); }

    public SigIdConfig Clone() => new SigIdConfig(_instance.clone());
  }

  public class SIDAlrmLink : UrbStruct
  {
    public SIDAlrmLink(Instance instance) : base(instance) { }

    public long AbsenceTime { get => GetLong("absenceTime"); set => SetLong("absenceTime", value); }
    /// <summary>
    /// Ctrl is an on/off switch, while AbsenceTime is a plain number read through AsLong.
    /// </summary>
    public AlarmEnabledEnum Ctrl { get => GetEnum<AlarmEnabledEnum>("ctrl"); set => SetEnum("ctrl", value); }
  }

  /// <summary>
  /// Alarms of the identification: wrong code (Id) and code absent (Link).
  /// </summary>
  public class SIDAlrmEn : UrbStruct
  {
    public SIDAlrmEn(Instance instance) : base(instance) { }

    public AlarmEnabledEnum Id { get => GetEnum<AlarmEnabledEnum>("id"); set => SetEnum("id", value); }
    /// <summary>
    /// The nested struct is wrapped on each access; its setters write into this SIDAlrmEn's
    /// instance.
    /// </summary>
    public SIDAlrmLink Link => new SIDAlrmLink(Item("link"));

    public SIDAlrmEn Clone() => new SIDAlrmEn(_instance.clone());
  }

  public class SISCodeState : UrbStruct
  {
    public SISCodeState(Instance instance) : base(instance) { }

    /// <summary>
    /// Read-only: the monitor reports these states and no setter exists.
    /// </summary>
    public AlarmStateEnum Id => GetEnum<AlarmStateEnum>("id");
    public AlarmStateEnum Link => GetEnum<AlarmStateEnum>("link");
  }

  /// <summary>
  /// The identification the monitor received last, how long ago, and its alarm states.
  /// </summary>
  public class SISCodeResult : UrbStruct
  {
    public SISCodeResult(Instance instance) : base(instance) { }

    /// <summary>
    /// Same string cast as SigIdConfig.Code.
    /// </summary>
    public string Code => (string)Item("code").Value;
    public long TimePassed => GetLong("timePassed");
    public SISCodeState State => new SISCodeState(Item("state"));
  }

  /// <summary>
  /// Alarm control of one monitor channel's parameters (items per FfmChannelsParamEnum).
  /// </summary>
  public class SChannelConfigurationBasicSingle : UrbStruct
  {
    public SChannelConfigurationBasicSingle(Instance instance) : base(instance) { }

    /// <summary>
    /// The item name is the enum member's name ("Mag", "Ddm" or "Sdm"). Renaming a member changes
    /// which item is looked up, and a missing item makes Item throw InvalidOperationException.
    /// </summary>
    public LimitBounds<AlarmEnabledEnum> GetConfiguration(FfmChannelsParamEnum param) => new LimitBounds<AlarmEnabledEnum>(Item(param.ToString()));
  }

  public interface IFfmRev2
  {
    string VirtualPath { get; }

    Task<SChannelsConfig> GetChannelConfig();
    Task SetChannelConfig(SChannelsConfig value);
    Task<SigIdConfig> GetSidConfig();
    Task SetSidConfig(SigIdConfig value);
    Task<SIDAlrmEn> GetSidAlarmConfig();
    Task SetSidAlarmConfig(SIDAlrmEn value);
    Task<SISCodeResult> GetSidCode();
    Task<int> GetEchoId();
    Task SetEchoId(int value);
    Task<int> GetEchoNamesapce();
    Task SetEchoNamesapce(int value);
    Task<bool> GetUpsPresent();
    Task SetUpsPresent(bool value);
    Task StartCommissioning(EChannelEnum channel);
    Task<EStateCommissioningEnum> GetCommissioningState();
    Task<SChannelConfigurationBasicSingle> GetChannelLimits(EChannelEnum channel);
    Task SetChannelLimits(EChannelEnum channel, SChannelConfigurationBasicSingle value);
    Task Reboot(CancellationToken token);
    Task ResetStat(CancellationToken token);
  }

  public static class FfmRev2Helper
  {
    /// <summary>
    /// Every value other than Cyrillic, including an out-of-range number, gets the Latin name.
    /// </summary>
    public static string GetDisplayName(CodePageEnum value) => value == CodePageEnum.Cyrillic ? "Кириллица" : "Латиница";

    public static string GetDisplayName(DeviceRoleEnum value)
    {
      switch (value)
      {
        case DeviceRoleEnum.Disable: return "Отключен";
        case DeviceRoleEnum.Localizer: return "Курсовой";
        case DeviceRoleEnum.Glide: return "Глиссадный";
        // The default branch covers Marker and any number outside the enum.
        default: return "Маркерный";
      }
    }
  }
}

namespace Net.Services.Beacons
{
  using Net.Services.FFMRev2;

  public interface IFfmBeacon : IBeacon
  {
    IFfmRev2 Ffm { get; }
  }

  /// <summary>
  /// The field monitor: its records are the device's own properties ("channelConfig",
  /// "sidConfig", "sidAlarm", "sidCode", "echoId", "echoNamespace", "upsPresent",
  /// "commissioningState", "channelLimits" + channel), its commands the private methods
  /// "startCommissioning", "reboot" and "resetStat".
  /// </summary>
  public class FfmBeaconDriver : BeaconBase, IFfmBeacon, IFfmRev2
  {
    /// <summary>
    /// Writes go through this driver, which is built over the base class's Channel in the
    /// constructor. Reads use the base Read.
    /// </summary>
    private readonly CfgDriver _cfg;

    public FfmBeaconDriver(IUddbNetService net, string path, int vid) : base(net, path, vid)
    {
      _cfg = new CfgDriver(Channel);
    }

    /// <summary>
    /// The interface view is the driver itself, so GetStatistic can cast the beacon back to
    /// FfmBeaconDriver.
    /// </summary>
    public IFfmRev2 Ffm => this;

    public Task<Instance> ReadRecord(string name) => Read(name);
    public string VirtualPath => DevicePath;

    /// <summary>
    /// Awaits the raw record, then applies wrap to the Instance it returns.
    /// </summary>
    private async Task<T> Get<T>(string name, Func<Instance, T> wrap) => wrap(await Read(name).ConfigureAwait(false));
    /// <summary>
    /// Sends the wrapper's instance whole under the record name. Only the items changed through the
    /// wrapper differ from what was read.
    /// </summary>
    private Task Put(string name, UrbType value) => _cfg.Write(name, value.GetInstance());

    /// <summary>
    /// Reads the record first to get an instance of the right kind. SetLong then stores the number
    /// as integer, enum or real, and the instance is written back. That is two round-trips per
    /// call.
    /// </summary>
    private async Task PutScalar(string name, long value)
    {
      var v = await Read(name).ConfigureAwait(false);
      v.SetLong(value);
      await _cfg.Write(name, v).ConfigureAwait(false);
    }

    public Task<SChannelsConfig> GetChannelConfig() => Get("channelConfig", i => new SChannelsConfig(i));
    public Task SetChannelConfig(SChannelsConfig value) => Put("channelConfig", value);
    public Task<SigIdConfig> GetSidConfig() => Get("sidConfig", i => new SigIdConfig(i));
    public Task SetSidConfig(SigIdConfig value) => Put("sidConfig", value);
    public Task<SIDAlrmEn> GetSidAlarmConfig() => Get("sidAlarm", i => new SIDAlrmEn(i));
    public Task SetSidAlarmConfig(SIDAlrmEn value) => Put("sidAlarm", value);
    public Task<SISCodeResult> GetSidCode() => Get("sidCode", i => new SISCodeResult(i));
    /// <summary>
    /// The long is cast to int, so values beyond int range are truncated.
    /// </summary>
    public Task<int> GetEchoId() => Get("echoId", i => (int)i.AsLong());
    public Task SetEchoId(int value) => PutScalar("echoId", value);
    public Task<int> GetEchoNamesapce() => Get("echoNamespace", i => (int)i.AsLong());
    public Task SetEchoNamesapce(int value) => PutScalar("echoNamespace", value);
    /// <summary>
    /// Any nonzero value reads as true; SetUpsPresent writes 1 or 0.
    /// </summary>
    public Task<bool> GetUpsPresent() => Get("upsPresent", i => i.AsLong() != 0);
    public Task SetUpsPresent(bool value) => PutScalar("upsPresent", value ? 1 : 0);
    /// <summary>
    /// The channel goes out as its enum number: CHANNEL1 is 0, CHANNEL2 is 1, CHANNEL3 is 2.
    /// </summary>
    public Task StartCommissioning(EChannelEnum channel) => Channel.Call(CfgDriver.PrivateIfc, "startCommissioning", a => a["channel"].Value = (int)channel);
    public Task<EStateCommissioningEnum> GetCommissioningState() => Get("commissioningState", i => (EStateCommissioningEnum)i.AsLong());
    /// <summary>
    /// The record name is built from the enum name, so CHANNEL2 reads "channelLimitsCHANNEL2".
    /// </summary>
    public Task<SChannelConfigurationBasicSingle> GetChannelLimits(EChannelEnum channel) => Get("channelLimits" + channel, i => new SChannelConfigurationBasicSingle(i));
    public Task SetChannelLimits(EChannelEnum channel, SChannelConfigurationBasicSingle value) => Put("channelLimits" + channel, value);
    public Task Reboot(CancellationToken token) => Channel.Call(CfgDriver.PrivateIfc, "reboot", null);
    /// <summary>
    /// Fixed arguments are filled into the call: unit "Ffm", kit 0 and channel 0.
    /// </summary>
    public Task ResetStat(CancellationToken token) => Channel.Call(CfgDriver.PrivateIfc, "resetStat", a => { a["unit"].Value = "Ffm"; a["kit"].Value = 0; a["channel"].Value = 0; });
  }

  public static class FfmBeaconHelper
  {
    /// <summary>
    /// Resolve throws InvalidOperationException when no IUddbNetService is registered. The driver
    /// is built synchronously and returned as a completed task.
    /// </summary>
    public static Task<IFfmBeacon> GetFfmBeacon(IUrbHost host, string path)
    {
      var net = host.IoC.Resolve<IUddbNetService>();
      return Task.FromResult<IFfmBeacon>(new FfmBeaconDriver(net, path, BeaconBase.GetVid(host, path)));
    }

    /// <summary>
    /// Pass-through to the driver's per-channel limits record.
    /// </summary>
    public static Task<SChannelConfigurationBasicSingle> GetConfiguration(IFfmBeacon ffm, EChannelEnum channel) => ffm.Ffm.GetChannelLimits(channel);
    public static Task SetConfiguration(IFfmBeacon ffm, EChannelEnum channel, SChannelConfigurationBasicSingle value) => ffm.Ffm.SetChannelLimits(channel, value);
    public static LimitBounds<AlarmEnabledEnum> GetConfiguration(SChannelConfigurationBasicSingle cfg, FfmChannelsParamEnum param) => cfg.GetConfiguration(param);

    /// <summary>
    /// Statistics of the channel's measured parameters (record "channelStat" + channel).
    /// </summary>
    public static async Task<SBasicStats> GetStatistic(IFfmBeacon ffm, EChannelEnum channel)
    {
      // Works only when ffm is an FfmBeaconDriver; any other IFfmBeacon makes the cast throw
      // InvalidCastException. For CHANNEL1 the record is "channelStatCHANNEL1".
      return new SBasicStats(await ((FfmBeaconDriver)ffm).ReadRecord("channelStat" + channel).ConfigureAwait(false));
    }
    public static string GetDisplayName(Enum value) => BeaconTexts.Name(value);
  }
}

namespace Net.Services.FFMRev2
{
  /// <summary>
  /// Statistics of one monitor channel's parameters (items per FfmChannelsParamEnum: min, max, avg).
  /// </summary>
  public class SBasicStats : UrbStruct
  {
    public SBasicStats(Instance instance) : base(instance) { }

    /// <summary>
    /// The item name is the parameter's enum name, as in SChannelConfigurationBasicSingle.
    /// </summary>
    public MiniStat GetStatistic(FfmChannelsParamEnum param) => new MiniStat(Item(param.ToString()));
  }
}
