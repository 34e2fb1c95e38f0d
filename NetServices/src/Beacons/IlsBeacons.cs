/*
 * Wraps the configuration records and telemetry of ILS localizer and glide-path beacons behind
 * typed getters and setters. Each record is found by a name built from a kind prefix and the key's
 * text, then wrapped in a typed struct. Configuration goes through the CfgDriver store held by
 * IlsBeaconBase, and telemetry goes through the beacon's own Read. The monitor of the active kit
 * is rebuilt from ActiveKit on each MonDevPair.Active access, so its statistics follow whichever
 * kit is on at that moment. The static helpers open drivers from a host and reach further records
 * by casting the interfaces back to the concrete drivers.
 */
using System;
using System.Threading.Tasks;
using Net.Services.Drivers.CfgGlideV2;
using Net.Services.Drivers.CfgLocV2;
using Net.Services.Drivers.GlideModRev3;
using Net.Services.Drivers.MonDevILSv3;
using Tormeno.Net.Desc;
using LocStats = Net.Services.Drivers.LocModRev4.SBasicStats;
using LocModDeviceEnum = Net.Services.Drivers.LocModRev4.LocModDeviceEnum;

namespace Net.Services.Beacons
{
  /// <summary>
  /// The monitor of the kit now on: its channel statistics (device records "monStat" + kit +
  /// channel).
  /// </summary>
  public class MonDevActive : KitUnit
  {
    /// <summary>
    /// Fetches a device record by name. The beacon passes its own Read here, so statistics come
    /// over the device channel, not from the configuration store.
    /// </summary>
    private readonly Func<string, Task<Instance>> _read;

    public MonDevActive(UrbChannel channel, int kit, Func<string, Task<Instance>> read) : base(channel, "MonDev", kit)
    {
      _read = read;
    }

    /// <summary>
    /// Builds the record name from the kit and the key's text, then reads and wraps it. For kit 2
    /// and a key whose enum member is named Chan1, the name is "monStatKit2Chan1". An enum's
    /// ToString gives its member name, so renaming a member changes which record is read.
    /// </summary>
    private async Task<T> Stat<T>(object channel, Func<Instance, T> wrap)
    {
      return wrap(await _read("monStatKit" + Kit + channel).ConfigureAwait(false));
    }

    /// <summary>
    /// The overloads differ only in which struct wraps the record. The compiler picks the overload
    /// by the key's enum type.
    /// </summary>
    public Task<SSimpleStats> GetStatistic(GlideControlChannelEnum channel) => Stat(channel, i => new SSimpleStats(i));

    public Task<SNarrPlusWideSimpleStat> GetStatistic(GlideTransmitChannelEnum channel) => Stat(channel, i => new SNarrPlusWideSimpleStat(i));

    public Task<SNarrPlusWideFullStat> ChannelStatFullLoc(ChannelNumberEnum channel) => Stat(channel, i => new SNarrPlusWideFullStat(i));

    public Task<SSimpleStats> GetExternalChannelStatWide(EAdditionalyAntEnum ant) => Stat(ant, i => new SSimpleStats(i));
  }

  /// <summary>
  /// The factory is called on every Active access, so each access builds a new monitor object, and
  /// a held monitor keeps the kit it saw when it was made.
  /// </summary>
  public class MonDevPair : KitPair
  {
    private readonly Func<MonDevActive> _active;

    public MonDevPair(UrbChannel channel, Func<MonDevActive> active) : base(channel, "MonDev")
    {
      _active = active;
    }

    /// <summary>
    /// The monitor of the kit now on, or null when no kit is on.
    /// </summary>
    public MonDevActive Active => _active();
  }

  /// <summary>
  /// The configuration store of a glide path, with the power records of its modulators.
  /// </summary>
  public class CfgGlideDriver : CfgDriver
  {
    public CfgGlideDriver(UrbChannel channel) : base(channel) { }

    /// <summary>
    /// Reads and writes go under the fixed record names GPMOD1 and GPMOD2, through the inherited
    /// CfgDriver Read and Write.
    /// </summary>
    public async Task<GPMODConfig> GetGPMOD1() => new GPMODConfig(await Read("GPMOD1").ConfigureAwait(false));
    public async Task<GPMODConfig> GetGPMOD2() => new GPMODConfig(await Read("GPMOD2").ConfigureAwait(false));
    public Task SetGPMOD1(GPMODConfig value) => Write("GPMOD1", value.GetInstance());
    public Task SetGPMOD2(GPMODConfig value) => Write("GPMOD2", value.GetInstance());
  }

  /// <summary>
  /// Records and telemetry of an ILS beacon (localizer or glide path): every configuration record
  /// and telemetry struct is a property of the device's own interface named by its kind and the
  /// enum value it is asked by (e.g. "monCfgChannel1", "modLimitsKit1").
  /// </summary>
  public abstract class IlsBeaconBase : BeaconBase
  {
    /// <summary>
    /// A null cfg falls back to a plain CfgDriver on the same channel; both drivers below pass
    /// null. The monitor lambda reads ActiveKit only when it is called, and a kit of 0 gives a null
    /// Active rather than a monitor of kit 0.
    /// </summary>
    protected IlsBeaconBase(IUddbNetService net, string path, int vid, CfgDriver cfg) : base(net, path, vid)
    {
      CfgStore = cfg ?? new CfgDriver(Channel);
      MonDev = new MonDevPair(Channel, () => ActiveKit == 0 ? null : new MonDevActive(Channel, ActiveKit, Read));
    }

    protected CfgDriver CfgStore { get; }

    public MonDevPair MonDev { get; }

    /// <summary>
    /// The record is read from CfgStore under the kind plus the key's text, so "monCfg" with a key
    /// named Chan1 reads "monCfgChan1". The wrap delegate turns the raw Instance into its typed
    /// struct.
    /// </summary>
    public async Task<T> GetRecord<T>(string kind, object key, Func<Instance, T> wrap)
    {
      return wrap(await CfgStore.Read(kind + key).ConfigureAwait(false));
    }

    /// <summary>
    /// Uses the same name scheme as GetRecord, so a record read and written with one kind and key
    /// refers to the same name.
    /// </summary>
    public Task SetRecord(string kind, object key, UrbType value)
    {
      return CfgStore.Write(kind + key, value.GetInstance());
    }

    /// <summary>
    /// Unlike GetRecord, reads through the beacon's own Read rather than CfgStore. The modStat
    /// telemetry records are fetched this way.
    /// </summary>
    public async Task<T> GetTelemetry<T>(string kind, object key, Func<Instance, T> wrap)
    {
      return wrap(await Read(kind + key).ConfigureAwait(false));
    }

    /// <summary>
    /// How many measurements the monitor channel's averages hold now.
    /// </summary>
    public async Task<int> GetCountAvg(object channel, int kit)
    {
      // Reads the whole monitor statistics record only to take its countAvg item, casting the long
      // to int. The kit is used as given, with no check against the active kit.
      return (int)(await Read("monStatKit" + kit + channel).ConfigureAwait(false)).getItem("countAvg").AsLong();
    }
  }

  public interface IGlideV2 : IBeacon
  {
    CfgGlideDriver Cfg { get; }
    KitPair GlideMod { get; }
    MonDevPair MonDev { get; }
    bool ManualUpdateUnitsMode { get; set; }

    Task<MonDevILSv3SChannelConfigurationBasicSingle> GetConfiguration(GlideControlChannelEnum channel);
    Task<MonDevILSv3SChannelConfigurationBasicNarrAndWideGlide> GetConfiguration(GlideTransmitChannelEnum channel);
    Task<GlideModRev3SBasicLimits> GetConfiguration(GlideKitEnum kit);
    Task SetConfiguration(GlideControlChannelEnum channel, MonDevILSv3SChannelConfigurationBasicSingle data);
    Task SetConfiguration(GlideTransmitChannelEnum channel, MonDevILSv3SChannelConfigurationBasicNarrAndWideGlide data);
    Task SetConfiguration(GlideKitEnum kit, GlideModRev3SBasicLimits data);
  }

  public interface ILocalizerV2 : IBeacon
  {
    CfgDriver Cfg { get; }
    KitPair LocModNC { get; }
    KitPair LocModWC { get; }
    MonDevPair MonDev { get; }
    bool ManualUpdateUnitsMode { get; set; }

    Task<MonDevILSv3SChannelConfigurationFullNarrAndWideLoc> GetConfiguration(ChannelNumberEnum channel);
    Task<MonDevILSv3SChannelConfigurationBasicSingle> GetConfiguration(EAdditionalyAntEnum ant);
    Task<LocModRev4SBasicLimits> GetConfiguration(LocModDeviceEnum device);
    Task SetConfiguration(ChannelNumberEnum channel, MonDevILSv3SChannelConfigurationFullNarrAndWideLoc data);
    Task SetConfiguration(EAdditionalyAntEnum ant, MonDevILSv3SChannelConfigurationBasicSingle data);
    Task SetConfiguration(LocModDeviceEnum device, LocModRev4SBasicLimits data);
    Task<LocStats> GetStatistic(LocModDeviceEnum device);
    Task<int> GetCountAvg(ChannelNumberEnum channel, int monitorDirection);
  }

  public class GlideV2Driver : IlsBeaconBase, IGlideV2
  {
    public GlideV2Driver(IUddbNetService net, string path, int vid) : base(net, path, vid, null)
    {
    }

    /// <summary>
    /// Made on first access and kept afterwards. It is a separate object from CfgStore, which
    /// GetRecord and SetRecord use, though both work on the same Channel.
    /// </summary>
    private CfgGlideDriver _cfg;
    public CfgGlideDriver Cfg => _cfg ?? (_cfg = new CfgGlideDriver(Channel));
    /// <summary>
    /// A new KitPair is built on every access.
    /// </summary>
    public KitPair GlideMod => new KitPair(Channel, "GlideMod");

    /// <summary>
    /// Control and transmit channels share the monCfg kind, so only the key's enum name tells their
    /// records apart. Kit limits go under modLimits.
    /// </summary>
    public Task<MonDevILSv3SChannelConfigurationBasicSingle> GetConfiguration(GlideControlChannelEnum channel) => GetRecord("monCfg", channel, i => new MonDevILSv3SChannelConfigurationBasicSingle(i));
    public Task<MonDevILSv3SChannelConfigurationBasicNarrAndWideGlide> GetConfiguration(GlideTransmitChannelEnum channel) => GetRecord("monCfg", channel, i => new MonDevILSv3SChannelConfigurationBasicNarrAndWideGlide(i));
    public Task<GlideModRev3SBasicLimits> GetConfiguration(GlideKitEnum kit) => GetRecord("modLimits", kit, i => new GlideModRev3SBasicLimits(i));
    public Task SetConfiguration(GlideControlChannelEnum channel, MonDevILSv3SChannelConfigurationBasicSingle data) => SetRecord("monCfg", channel, data);
    public Task SetConfiguration(GlideTransmitChannelEnum channel, MonDevILSv3SChannelConfigurationBasicNarrAndWideGlide data) => SetRecord("monCfg", channel, data);
    public Task SetConfiguration(GlideKitEnum kit, GlideModRev3SBasicLimits data) => SetRecord("modLimits", kit, data);
  }

  public class LocalizerV2Driver : IlsBeaconBase, ILocalizerV2
  {
    public LocalizerV2Driver(IUddbNetService net, string path, int vid) : base(net, path, vid, null)
    {
    }

    /// <summary>
    /// Exposes the same store that GetRecord and SetRecord use.
    /// </summary>
    public CfgDriver Cfg => CfgStore;
    /// <summary>
    /// As with GlideMod, each access builds a new KitPair.
    /// </summary>
    public KitPair LocModNC => new KitPair(Channel, "LocModNC");
    public KitPair LocModWC => new KitPair(Channel, "LocModWC");

    public Task<MonDevILSv3SChannelConfigurationFullNarrAndWideLoc> GetConfiguration(ChannelNumberEnum channel) => GetRecord("monCfg", channel, i => new MonDevILSv3SChannelConfigurationFullNarrAndWideLoc(i));
    public Task<MonDevILSv3SChannelConfigurationBasicSingle> GetConfiguration(EAdditionalyAntEnum ant) => GetRecord("monCfg", ant, i => new MonDevILSv3SChannelConfigurationBasicSingle(i));
    public Task<LocModRev4SBasicLimits> GetConfiguration(LocModDeviceEnum device) => GetRecord("modLimits", device, i => new LocModRev4SBasicLimits(i));
    public Task SetConfiguration(ChannelNumberEnum channel, MonDevILSv3SChannelConfigurationFullNarrAndWideLoc data) => SetRecord("monCfg", channel, data);
    public Task SetConfiguration(EAdditionalyAntEnum ant, MonDevILSv3SChannelConfigurationBasicSingle data) => SetRecord("monCfg", ant, data);
    public Task SetConfiguration(LocModDeviceEnum device, LocModRev4SBasicLimits data) => SetRecord("modLimits", device, data);
    /// <summary>
    /// Modulator statistics are read as telemetry, under "modStat" plus the device's name.
    /// </summary>
    public Task<LocStats> GetStatistic(LocModDeviceEnum device) => GetTelemetry("modStat", device, i => new LocStats(i));
    /// <summary>
    /// How many measurements the channel's averages hold now in the monitor at the complex's
    /// direction <paramref name="monitorDirection"/>: the kits' monitors stand at directions 3
    /// (kit 1) and 4 (kit 2).
    /// </summary>
    public Task<int> GetCountAvg(ChannelNumberEnum channel, int monitorDirection) => base.GetCountAvg(channel, monitorDirection - 2);
  }

  public static class LocalizerV2Helper
  {
    /// <summary>
    /// Builds the driver at once from the host's net service and the VID found for the path, and
    /// returns it as an already completed task. Unlike GetGlideV2, this method is not an extension.
    /// </summary>
    public static Task<ILocalizerV2> GetLocalizerV2(IUrbHost host, string path)
    {
      var net = host.IoC.Resolve<IUddbNetService>();
      var vid = BeaconBase.GetVid(host, path);
      return Task.FromResult<ILocalizerV2>(new LocalizerV2Driver(net, path, vid));
    }

    /// <summary>
    /// Casts to LocalizerV2Driver, so any other ILocalizerV2 implementation throws
    /// InvalidCastException. The record name is "modCfg" plus the device's name.
    /// </summary>
    public static Task<LocModRev4ConfigParam> GetConfiguration(ILocalizerV2 loc, LocModConfigDeviceEnum device)
    {
      return ((LocalizerV2Driver)loc).GetRecord("modCfg", device, i => new LocModRev4ConfigParam(i));
    }

    public static Task SetConfiguration(ILocalizerV2 loc, LocModConfigDeviceEnum device, LocModRev4ConfigParam cfg)
    {
      return ((LocalizerV2Driver)loc).SetRecord("modCfg", device, cfg);
    }

    /// <summary>
    /// Parameters are looked up by the enum member's name.
    /// </summary>
    public static double GetConfiguration(LocModRev4ConfigParam cfg, LocModConfigParamEnum param) => cfg.Get(param.ToString());

    public static void SetConfiguration(LocModRev4ConfigParam cfg, LocModConfigParamEnum param, double value) => cfg.Set(param.ToString(), value);
  }

  public static class GlideV2Helper
  {
    /// <summary>
    /// Resolves the net service and the VID for the path at once, then returns the driver as an
    /// already completed task.
    /// </summary>
    public static Task<IGlideV2> GetGlideV2(this IUrbHost host, string path)
    {
      var net = host.IoC.Resolve<IUddbNetService>();
      var vid = BeaconBase.GetVid(host, path);
      return Task.FromResult<IGlideV2>(new GlideV2Driver(net, path, vid));
    }

    /// <summary>
    /// Every helper that reaches a record IGlideV2 does not declare goes through this cast. It
    /// throws InvalidCastException for any other implementation.
    /// </summary>
    private static GlideV2Driver D(IGlideV2 glide) => (GlideV2Driver)glide;

    /// <summary>
    /// Channel limits share the modLimits kind with the kit limits, and channel levels go under
    /// modCfg. Only the key's enum name separates these records.
    /// </summary>
    public static Task<GlideModRev3SNarrPlusWideBasicLimits> GetConfiguration(IGlideV2 glide, GlideModChannelEnum channel) => D(glide).GetRecord("modLimits", channel, i => new GlideModRev3SNarrPlusWideBasicLimits(i));
    public static Task<GlideModRev3ChannelLevel> GetConfiguration(IGlideV2 glide, GlideModConfigChannelEnum channel) => D(glide).GetRecord("modCfg", channel, i => new GlideModRev3ChannelLevel(i));
    /// <summary>
    /// Overloads the interface already declares just forward to it.
    /// </summary>
    public static Task<GlideModRev3SBasicLimits> GetConfiguration(IGlideV2 glide, GlideKitEnum kit) => glide.GetConfiguration(kit);
    public static Task SetConfiguration(IGlideV2 glide, GlideModChannelEnum channel, GlideModRev3SNarrPlusWideBasicLimits data) => D(glide).SetRecord("modLimits", channel, data);
    public static Task SetConfiguration(IGlideV2 glide, GlideModConfigChannelEnum channel, GlideModRev3ChannelLevel data) => D(glide).SetRecord("modCfg", channel, data);
    public static Task SetConfiguration(IGlideV2 glide, GlideKitEnum kit, GlideModRev3SBasicLimits data) => glide.SetConfiguration(kit, data);

    public static LimitBounds<GlideModRev3AlarmEnabledEnum> GetConfiguration(GlideModRev3SBasicLimits limits, GlideModParamEnum param) => limits.GetConfiguration(param);
    public static GlideV2GlideModBounds GetConfiguration(GlideModRev3SBasicLimits limits, GlideModDeviceParamEnum param) => limits.GetBounds(param);

    public static Task<MonDevILSv3SChannelConfigurationBasicNarrAndWideGlide> GetConfiguration(IGlideV2 glide, GlideTransmitChannelEnum channel) => glide.GetConfiguration(channel);
    public static Task SetConfiguration(IGlideV2 glide, GlideTransmitChannelEnum channel, MonDevILSv3SChannelConfigurationBasicNarrAndWideGlide data) => glide.SetConfiguration(channel, data);

    /// <summary>
    /// Level parameters are read and written by the enum member's name.
    /// </summary>
    public static double GetConfiguration(GlideModRev3ChannelLevel level, GlideModConfigParamEnum param) => level.Get(param.ToString());
    public static void SetConfiguration(GlideModRev3ChannelLevel level, GlideModConfigParamEnum param, double value) => level.Set(param.ToString(), value);

    public static long GetConfiguration(MonDevILSv3SChannelConfigurationBasicNarrAndWideGlide cfg, GlideTransmitGainParam param) => cfg.GetGainConfiguration(param);
    public static void SetConfiguration(MonDevILSv3SChannelConfigurationBasicNarrAndWideGlide cfg, GlideTransmitGainParam param, long value) => cfg.SetGainConfiguration(param, value);

    /// <summary>
    /// Channel and kit statistics both go under "modStat", so only the key's enum name tells their
    /// records apart.
    /// </summary>
    public static Task<SNarrPlusWideSimpleStat> GetStatistic(IGlideV2 glide, GlideModChannelEnum channel) => D(glide).GetTelemetry("modStat", channel, i => new SNarrPlusWideSimpleStat(i));
    public static Task<SBasicStats> GetStatistic(IGlideV2 glide, GlideKitEnum kit) => D(glide).GetTelemetry("modStat", kit, i => new SBasicStats(i));
    /// <summary>
    /// The caller picks the kit by passing a monitor, usually MonDev.Active. A null monitor throws
    /// NullReferenceException.
    /// </summary>
    public static Task<SNarrPlusWideSimpleStat> GetStatistic(MonDevActive active, GlideTransmitChannelEnum channel) => active.GetStatistic(channel);

    public static GlideModMiniStat GetStatistic(SBasicStats stat, GlideModDeviceParamEnum param) => stat.GetStatistic(param);
    public static MiniStat GetStatistic(SSimpleStats stat, GlideModParamEnum param) => stat.GetStatistic(param);
    public static MiniStat GetStatistic(SSimpleStats stat, GlideTransmitGainParam param) => stat.GetStatistic(param);
    public static MiniStat GetStatistic(SSimpleStats stat, GlideTransmitLimitParamEnum param) => stat.GetStatistic(param);

    public static double GetDdm(GlideModRev3Level level) => level.Ddm;
    public static double GetSdm(GlideModRev3Level level) => level.Sdm;
    public static void SetDdm(GlideModRev3Level level, double value) => level.Ddm = value;
    public static void SetSdm(GlideModRev3Level level, double value) => level.Sdm = value;

    /// <summary>
    /// Takes the active kit once, through a new monitor object, and returns 0 without reading
    /// anything when no kit is on. With kit 2 active and a channel named Chan1, it reads countAvg
    /// from "monStatKit2Chan1".
    /// </summary>
    public static Task<int> GetCountAvg(IGlideV2 glide, GlideTransmitChannelEnum channel)
    {
      var d = D(glide);
      var active = glide.MonDev.Active;
      return active == null ? Task.FromResult(0) : d.GetCountAvg(channel, active.Kit);
    }

    /// <summary>
    /// Display texts come from BeaconTexts and accept a value of any enum.
    /// </summary>
    public static string GetDisplayName(Enum value) => BeaconTexts.Name(value);
    public static string GetDisplayUnits(Enum value) => BeaconTexts.Units(value);
    public static string GetFormatString(Enum value) => BeaconTexts.Format(value);
  }
}
