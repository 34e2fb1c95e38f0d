/*
 * Holds a manual-mode configuration: a generator commutation value, ILS and VOR settings groups,
 * and a list of per-word ARINC settings. The nested groups and the list start as new instances, so
 * a freshly built object has no null members unless a caller assigns one.
 */
using System.Collections.Generic;
using Net.Services.ASCD;

namespace ElbeBex.Mds.ManualMode
{
  public class AscdConfiguration
  {
    public EGeneratorCommutationEnum GeneratorCommutation { get; set; }
    public IlsSettingsType IlsSettings { get; set; } = new IlsSettingsType();
    public VorSettingsType VorSettings { get; set; } = new VorSettingsType();
    public List<WordSettingsType> WordsSettings { get; set; } = new List<WordSettingsType>();

    public class IlsSettingsType
    {
      public EIlsCommutationEnum Commutation { get; set; }
      public EInputSelectionEnum InputSelection { get; set; }
      public EKitOutputEnum KitOutput { get; set; }
      public EControlEnum Control { get; set; }
      public EPkBanEnum PkBan { get; set; }
      public EArincTypeSendEnum ArincTypeSend { get; set; }

      public ESourceIDEnum SourceId { get; set; }
      public EArincChannelEnum ArincChannel { get; set; }
    }

    /// <summary>
    /// Shares input selection, kit output, control, send type, source ID and channel with the ILS
    /// group, and has RPM sensitivity and RPM ban in place of PK ban.
    /// </summary>
    public class VorSettingsType
    {
      public EVorCommutationEnum Commutation { get; set; }
      public EInputSelectionEnum InputSelection { get; set; }
      public EKitOutputEnum KitOutput { get; set; }
      public ERpmSensitivityEnum RpmSensitivity { get; set; }
      public ERpmBanEnum RpmBan { get; set; }
      public EControlEnum Control { get; set; }
      public EArincTypeSendEnum ArincTypeSend { get; set; }

      public ESourceIDEnum SourceId { get; set; }
      public EArincChannelEnum ArincChannel { get; set; }
    }

    /// <summary>
    /// One ARINC word entry: its address, data value, send type, period and target channel.
    /// </summary>
    public class WordSettingsType
    {
      public int Address { get; set; }
      public long Data { get; set; }
      public EArincTypeSendEnum ArincTypeSend { get; set; }
      public int Period { get; set; }
      public EArincChannelEnum ArincChannel { get; set; }
    }
  }
}
