using System;

namespace Net.Services.Drivers
{
  /// <summary>
  /// The air policy levels of a probe profile, valued as 031's Driver.eAirPolicy: a message is
  /// sent when its level is at most the profile's.
  /// </summary>
  public enum EAirPolicyEnum
  {
    Black = TELSAVEL.Net.Services.Probe.Driver.eAirPolicy.BlackLevel,
    Red = TELSAVEL.Net.Services.Probe.Driver.eAirPolicy.RedLevel,
    Orange = TELSAVEL.Net.Services.Probe.Driver.eAirPolicy.OrangeLevel,
    Yellow = TELSAVEL.Net.Services.Probe.Driver.eAirPolicy.YellowLevel,
    Green = TELSAVEL.Net.Services.Probe.Driver.eAirPolicy.GreenLevel
  }
}

namespace Net.Services.Drivers.Probe
{
  public static class ProbeInterfaceHelper
  {
    public static string GetDisplayName(EAirPolicyEnum level)
    {
      switch (level)
      {
        case EAirPolicyEnum.Black: return "Чёрный";
        case EAirPolicyEnum.Red: return "Красный";
        case EAirPolicyEnum.Orange: return "Оранжевый";
        case EAirPolicyEnum.Yellow: return "Жёлтый";
        case EAirPolicyEnum.Green: return "Зелёный";
        default: throw new ArgumentOutOfRangeException(nameof(level));
      }
    }
  }
}
