using System;
using Tormeno.Net.Desc;

namespace Net.Services.Drivers.MonDevILSv3
{
  /// <summary>
  /// Full statistics of a localizer monitor channel: the power statistics per gain parameter.
  /// </summary>
  public class SNarrPlusWideFullStat : Net.Services.Drivers.CfgGlideV2.SNarrPlusWideSimpleStat
  {
    public SNarrPlusWideFullStat(Instance instance) : base(instance) { }

    public MiniStat GetPowerStatistic<TParam>(TParam param) where TParam : struct, Enum => GetStatistic(param);
  }
  /// <summary>
  /// Whether a limit raises an alarm; the tool's files name the two values Disabled/Enabled and Off/On.
  /// </summary>
  public enum MonDevILSv3AlarmEnabledEnum
  {
    Disabled = 0, Off = Disabled,
    Enabled = 1, On = Enabled
  }

  /// <summary>
  /// What a monitor channel's antenna is used for.
  /// </summary>
  public enum MonDevILSv3EAntUsageTypeEnum
  {
    SignalReceive = 0,
    SignalTransmit = 1,
    LocGlide500Transmitting = 2
  }

  /// <summary>
  /// Limits of a single-antenna monitor channel: one bound per parameter (items named as the
  /// parameter), and its usage.
  /// </summary>
  public class MonDevILSv3SChannelConfigurationBasicSingle : UrbStruct
  {
    public MonDevILSv3SChannelConfigurationBasicSingle(Instance instance) : base(instance) { }

    public MonDevILSv3EAntUsageTypeEnum UsageType => GetEnum<MonDevILSv3EAntUsageTypeEnum>("usageType");

    /// <summary>
    /// Gain of the channel's receiver.
    /// </summary>
    public long Gain { get => GetLong("gain"); set => SetLong("gain", value); }

    public LimitBounds<MonDevILSv3AlarmEnabledEnum> GetConfiguration<TParam>(TParam param) where TParam : struct, Enum
    {
      return new LimitBounds<MonDevILSv3AlarmEnabledEnum>(Item(param.ToString()));
    }

    public MonDevILSv3SChannelConfigurationBasicSingle Clone() => new MonDevILSv3SChannelConfigurationBasicSingle(_instance.clone());
  }

  /// <summary>
  /// Limits of a narrow-plus-wide monitor channel of the glide path (items per parameter) with
  /// the gains of its receivers (items "gain" + parameter).
  /// </summary>
  public class MonDevILSv3SChannelConfigurationBasicNarrAndWideGlide : MonDevILSv3SChannelConfigurationBasicSingle
  {
    public MonDevILSv3SChannelConfigurationBasicNarrAndWideGlide(Instance instance) : base(instance) { }

    public long GetGainConfiguration<TParam>(TParam param) where TParam : struct, Enum => GetLong("gain" + param);

    public void SetGainConfiguration<TParam>(TParam param, long value) where TParam : struct, Enum => SetLong("gain" + param, value);
  }

  /// <summary>
  /// Limits and gains of a narrow-plus-wide monitor channel of the localizer.
  /// </summary>
  public class MonDevILSv3SChannelConfigurationFullNarrAndWideLoc : MonDevILSv3SChannelConfigurationBasicNarrAndWideGlide
  {
    public MonDevILSv3SChannelConfigurationFullNarrAndWideLoc(Instance instance) : base(instance) { }
  }

  /// <summary>
  /// Statistics of a single monitor channel (items per parameter: min, max, avg).
  /// </summary>
  public class SSimpleStats : UrbStruct
  {
    public SSimpleStats(Instance instance) : base(instance) { }

    public MiniStat GetStatistic<TParam>(TParam param) where TParam : struct, Enum => new MiniStat(Item(param.ToString()));

    /// <summary>
    /// How many measurements the averages hold.
    /// </summary>
    public long CountAvg => GetLong("countAvg");
  }

}

namespace Net.Services.Drivers.GlideModRev3
{
  /// <summary>
  /// Whether a limit raises an alarm; the tool's files name the two values Disabled/Enabled,
  /// Disable/Enable and Off/On.
  /// </summary>
  public enum GlideModRev3AlarmEnabledEnum
  {
    Disabled = 0, Disable = Disabled, Off = Disabled,
    Enabled = 1, Enable = Enabled, On = Enabled
  }

  /// <summary>
  /// Limits of a glide path modulator kit's own parameters (items per parameter).
  /// </summary>
  public class GlideModRev3SBasicLimits : UrbStruct
  {
    public GlideModRev3SBasicLimits(Instance instance) : base(instance) { }

    public LimitBounds<GlideModRev3AlarmEnabledEnum> GetConfiguration<TParam>(TParam param) where TParam : struct, Enum
    {
      return new LimitBounds<GlideModRev3AlarmEnabledEnum>(Item(param.ToString()));
    }

    /// <summary>
    /// The bounds of one of the kit's own parameters, in the decimal form the kit editors use.
    /// </summary>
    public Net.Services.Drivers.CfgGlideV2.GlideV2GlideModBounds GetBounds<TParam>(TParam param) where TParam : struct, Enum
    {
      return new Net.Services.Drivers.CfgGlideV2.GlideV2GlideModBounds(Item(param.ToString()));
    }
  }

  /// <summary>
  /// Limits of a glide path modulator channel, narrow and wide (items per parameter).
  /// </summary>
  public class GlideModRev3SNarrPlusWideBasicLimits : GlideModRev3SBasicLimits
  {
    public GlideModRev3SNarrPlusWideBasicLimits(Instance instance) : base(instance) { }
  }

  /// <summary>
  /// Statistics of the modulator kit's own parameters (items per parameter).
  /// </summary>
  public class SBasicStats : UrbStruct
  {
    public SBasicStats(Instance instance) : base(instance) { }

    public GlideModMiniStat GetStatistic<TParam>(TParam param) where TParam : struct, Enum => new GlideModMiniStat(Item(param.ToString()));
  }

  public class GlideModMiniStat : MiniStat
  {
    public GlideModMiniStat(Instance instance) : base(instance) { }
  }
}

namespace Net.Services.Drivers.CfgGlideV2
{
  /// <summary>
  /// Limits of one of a glide path modulator kit's own parameters (items up, down, mid,
  /// warningPercent, alarmEnable).
  /// </summary>
  public class GlideV2GlideModBounds : UrbStruct
  {
    public GlideV2GlideModBounds(Instance instance) : base(instance) { }

    public decimal Up { get => (decimal)GetDouble("up"); set => SetDouble("up", (double)value); }
    public decimal Down { get => (decimal)GetDouble("down"); set => SetDouble("down", (double)value); }
    public decimal Mid { get => (decimal)GetDouble("mid"); set => SetDouble("mid", (double)value); }
    public int WarningPercent { get => (int)GetLong("warningPercent"); set => SetLong("warningPercent", value); }
    public Net.Services.Drivers.GlideModRev3.GlideModRev3AlarmEnabledEnum AlarmEnable { get => GetEnum<Net.Services.Drivers.GlideModRev3.GlideModRev3AlarmEnabledEnum>("alarmEnable"); set => SetEnum("alarmEnable", value); }
  }

  /// <summary>
  /// Levels of one output of the modulator: DDM and SDM (items ddm, sdm).
  /// </summary>
  public class GlideModRev3Level : UrbStruct
  {
    public GlideModRev3Level(Instance instance) : base(instance) { }

    public double Ddm { get => GetDouble("ddm"); set => SetDouble("ddm", value); }
    public double Sdm { get => GetDouble("sdm"); set => SetDouble("sdm", value); }
  }

  /// <summary>
  /// Levels of a modulator channel: A is the narrow (course) output, B the wide (clearance), and
  /// the channel's other settings as items per parameter.
  /// </summary>
  public class GlideModRev3ChannelLevel : UrbStruct
  {
    public GlideModRev3ChannelLevel(Instance instance) : base(instance) { }

    public GlideModRev3Level A => new GlideModRev3Level(Item("a"));
    public GlideModRev3Level B => new GlideModRev3Level(Item("b"));

    public double Get(string param) => GetDouble(param);
    public void Set(string param, double value) => SetDouble(param, value);
  }

  public class SNarrPlusWideSimpleStat : Net.Services.Drivers.MonDevILSv3.SSimpleStats
  {
    public SNarrPlusWideSimpleStat(Instance instance) : base(instance) { }
  }


  public class MaxPowerClass
  {
    public MaxPowerClass(double min, double max)
    {
      Min = min;
      Max = max;
    }

    public double Min { get; }
    public double Max { get; }
  }

  /// <summary>
  /// The power settings of one glide path modulator (GPMOD1/2): its maximum power, within the
  /// limits the record's description gives.
  /// </summary>
  public class GPMODConfig : UrbStruct
  {
    public GPMODConfig(Instance instance) : base(instance) { }

    public double MaxPower { get => GetDouble("maxPower"); set => SetDouble("maxPower", value); }

    public MaxPowerClass MaxPowerClass => new MaxPowerClass(GetDouble("maxPowerMin"), GetDouble("maxPowerMax"));
  }

  public enum GlideKitEnum { Kit1, Kit2 }

  /// <summary>
  /// Modulator channels with statistics and limits: course and clearance of each kit.
  /// </summary>
  public enum GlideModChannelEnum { Kit1Course, Kit1Clearance, Kit2Course, Kit2Clearance }

  public enum GlideModConfigChannelEnum { Kit1Course, Kit1Clearance, Kit2Course, Kit2Clearance }

  public enum GlideModParamEnum { Ddm, Sdm, Power, Frequency }

  public enum GlideModDeviceParamEnum { Temperature, Voltage, Current, Vswr }

  public enum GlideModConfigParamEnum { Power, Phase, Frequency }

  public enum GlideTransmitChannelEnum { Course, Clearance }

  public enum GlideTransmitGainParam { GainNarrow, GainWide }

  public enum GlideTransmitLimitParamEnum { DdmNarrow, SdmNarrow, PowerNarrow, DdmWide, SdmWide, PowerWide }

  public enum GlideControlChannelEnum { Near, Far }

  public enum GlideControlChannelLimitParam { SWR, Power, DevCur }
}

namespace Net.Services.Drivers.LocModRev4
{
  public enum LocModDeviceEnum { Modulator, Suppressor, Puncher, PlcHead }

  public enum LocModParamEnum { Ddm, Sdm, Power, Frequency }

  public enum LocModRev4AlarmEnabledEnum
  {
    Disabled = 0,
    Enabled = 1
  }

  /// <summary>
  /// Statistics of a localizer modulator unit (items per parameter).
  /// </summary>
  public class SBasicStats : Net.Services.Drivers.GlideModRev3.SBasicStats
  {
    public SBasicStats(Instance instance) : base(instance) { }
  }
}

namespace Net.Services.Drivers.CfgLocV2
{
  /// <summary>
  /// Limits of a localizer modulator unit (items per parameter).
  /// </summary>
  public class LocModRev4SBasicLimits : UrbStruct
  {
    public LocModRev4SBasicLimits(Instance instance) : base(instance) { }

    public LimitBounds<Net.Services.Drivers.LocModRev4.LocModRev4AlarmEnabledEnum> GetConfiguration<TParam>(TParam param) where TParam : struct, Enum
    {
      return new LimitBounds<Net.Services.Drivers.LocModRev4.LocModRev4AlarmEnabledEnum>(Item(param.ToString()));
    }
  }

  /// <summary>
  /// Settings of a localizer modulator (items per parameter).
  /// </summary>
  public class LocModRev4ConfigParam : UrbStruct
  {
    public LocModRev4ConfigParam(Instance instance) : base(instance) { }

    public double Get(string param) => GetDouble(param);
    public void Set(string param, double value) => SetDouble(param, value);
  }

  public enum LocModConfigParamEnum { Ddm, Sdm, Power, Phase }

  public enum LocModConfigDeviceEnum { Kit1Course, Kit1Clearance, Kit2Course, Kit2Clearance }

  public enum LocTransmitChannelLimitParam { DdmNarrow, SdmNarrow, PowerNarrow, DdmWide, SdmWide, PowerWide, PhaseDiff }

  public enum LocTransmitChannelParamGain { GainNarrow, GainWide }

  public enum LocControlChannelLimitParam { Ddm, Sdm, Power }

  /// <summary>
  /// Monitor channels of the localizer.
  /// </summary>
  public enum ChannelNumberEnum { Channel1, Channel2, Channel3, Channel4 }

  /// <summary>
  /// Additional (external) antennas of the localizer monitor.
  /// </summary>
  public enum EAdditionalyAntEnum { Ant1, Ant2 }
}
