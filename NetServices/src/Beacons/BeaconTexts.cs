/*
 * Three lookups are keyed by an enum member's name, so members that share a name get the same text
 * whichever enum type they belong to. Name falls back to the member's own name, Units falls back
 * to an empty string, and Format falls back to "F1". The extension methods at the end simply
 * forward to these three lookups.
 */
using System;
using System.Collections.Generic;

namespace Net.Services.Beacons
{
  /// <summary>
  /// Display names, units and number formats of the beacon drivers' channels and parameters.
  /// A value without its own text is shown by its name.
  /// </summary>
  public static class BeaconTexts
  {
    /// <summary>
    /// Lookups go through ToString, so a combined or undefined enum value such as "3" or "A, B" is
    /// not found and is shown as that text.
    /// </summary>
    private static readonly Dictionary<string, string> Names = new Dictionary<string, string>
    {
      { "Kit1", "Комплект 1" }, { "Kit2", "Комплект 2" }, { "Rx1", "Приёмник 1" }, { "Rx2", "Приёмник 2" },
      { "Aru1", "АРУ 1" }, { "Aru2", "АРУ 2" },
      { "Course", "Курс" }, { "Clearance", "Клиренс" },
      { "Kit1Course", "Комплект 1, курс" }, { "Kit1Clearance", "Комплект 1, клиренс" },
      { "Kit2Course", "Комплект 2, курс" }, { "Kit2Clearance", "Комплект 2, клиренс" },
      { "Ddm", "РГМ" }, { "Sdm", "СГМ" }, { "Power", "Мощность" }, { "Frequency", "Частота" }, { "Phase", "Фаза" },
      { "Temperature", "Температура" }, { "Voltage", "Напряжение" }, { "Current", "Ток" }, { "Vswr", "КСВ" },
      { "SWR", "КСВ" }, { "DevCur", "Ток" }, { "GainNarrow", "Усиление УК" }, { "GainWide", "Усиление ШК" },
      { "Modulator", "Модулятор" }, { "Suppressor", "Подавитель" }, { "Puncher", "Манипулятор" }, { "PlcHead", "Головка ПЛК" },
      { "Width", "Длительность" }, { "Rise", "Фронт" }, { "Fall", "Спад" }, { "Span", "Интервал" },
      { "Delay", "Задержка" }, { "Efficiency", "Эффективность" },
      { "DdmNarrow", "РГМ УК" }, { "SdmNarrow", "СГМ УК" }, { "PowerNarrow", "Мощность УК" },
      { "DdmWide", "РГМ ШК" }, { "SdmWide", "СГМ ШК" }, { "PowerWide", "Мощность ШК" }, { "PhaseDiff", "Разность фаз" },
      { "CHANNEL1", "Канал 1" }, { "CHANNEL2", "Канал 2" }, { "CHANNEL3", "Канал 3" }
    };

    private static readonly Dictionary<string, string> Unit = new Dictionary<string, string>
    {
      { "Ddm", "%" }, { "Sdm", "%" }, { "Power", "Вт" }, { "DdmNarrow", "%" }, { "SdmNarrow", "%" }, { "PowerNarrow", "Вт" },
      { "DdmWide", "%" }, { "SdmWide", "%" }, { "PowerWide", "Вт" }, { "PhaseDiff", "°" }, { "Frequency", "кГц" }, { "Phase", "°" },
      { "Temperature", "°C" }, { "Voltage", "В" }, { "Current", "А" }, { "DevCur", "А" },
      { "Width", "мкс" }, { "Rise", "мкс" }, { "Fall", "мкс" }, { "Span", "мкс" }, { "Delay", "мкс" }, { "Efficiency", "%" }
    };

    public static string Name(Enum value)
    {
      string text;
      // For example, Kit1 becomes "Комплект 1", while a member Foo that is not listed is shown as
      // "Foo".
      return Names.TryGetValue(value.ToString(), out text) ? text : value.ToString();
    }

    public static string Units(Enum value)
    {
      string text;
      // An unlisted member yields an empty string, never null.
      return Unit.TryGetValue(value.ToString(), out text) ? text : string.Empty;
    }

    public static string Format(Enum value)
    {
      // For example, a Ddm value of 12.34567 with "F3" gives "12.346", a Vswr value uses "F2", and
      // a Power value of 15.27 falls through to "F1" and gives "15.3".
      switch (value.ToString())
      {
        case "Ddm":
        case "Sdm":
          return "F3";
        case "Vswr":
        case "SWR":
          return "F2";
        default:
          return "F1";
      }
    }
  }
}

namespace Net.Services.Beacons
{
  /// <summary>
  /// Texts of the beacon drivers' enum values (<see cref="BeaconTexts"/>).
  /// </summary>
  public static class BeaconEnumExtensions
  {
    /// <summary>
    /// These extend System.Enum itself, so they are available on every enum type in scope, not only
    /// the beacon drivers' enums.
    /// </summary>
    public static string GetDisplayName(this Enum value) => BeaconTexts.Name(value);
    public static string GetDisplayUnits(this Enum value) => BeaconTexts.Units(value);
    public static string GetFormatString(this Enum value) => BeaconTexts.Format(value);
  }
}
