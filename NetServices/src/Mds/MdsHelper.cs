/*
 * Maps ASCD enum values to the operator's Russian labels through a single dictionary keyed by
 * boxed Enum values. GetDisplayName returns the label, or the value's own ToString when it has no
 * entry.
 */
using System;
using System.Collections.Generic;
using Net.Services.ASCD;

namespace Net.Services.Mds
{
  /// <summary>
  /// Display names of the ASCD's values for the operator.
  /// </summary>
  public static class MdsHelper
  {
    /// <summary>
    /// Enum keys compare by both type and value, so EVorCommutationEnum.ILS and
    /// EIlsCommutationEnum.ILS are separate entries even when their numbers are equal. A second
    /// entry for the same value makes Add throw ArgumentException while this field initialises, and
    /// every later use of MdsHelper then fails with TypeInitializationException.
    /// </summary>
    private static readonly Dictionary<Enum, string> Names = new Dictionary<Enum, string>
    {
      { EConnectedBlocksEnum.None, "Блок не подключен" },
      { EConnectedBlocksEnum.Vor, "VOR-85" },
      { EConnectedBlocksEnum.Ils, "ILS-85" },
      { EConnectedBlocksEnum.Both, "VOR-85 и ILS-85" },
      { EConnectedBlocksEnum.Unknown, "Неизвестно" },
      { EGeneratorCommutationEnum.None, "Не подключен" },
      { EGeneratorCommutationEnum.Standby, "Дежурный режим" },
      { EGeneratorCommutationEnum.ILS, "ILS" },
      { EGeneratorCommutationEnum.Loc, "Курс" },
      { EGeneratorCommutationEnum.Local, "Местный" },
      { EGeneratorCommutationEnum.MainLine, "Основная линия" },
      { EGeneratorCommutationEnum.Lines, "Линии" },
      { EGeneratorCommutationEnum.Navigation, "Навигация" },
      { EVorCommutationEnum.Off, "Отключено" },
      { EVorCommutationEnum.Select, "Выбор" },
      { EVorCommutationEnum.feeder, "Фидер" },
      { EVorCommutationEnum.lf_afu, "НЧ АФУ" },
      { EVorCommutationEnum.CheckU5v, "+5 В" },
      { EVorCommutationEnum.CheckU15v, "+15 В" },
      { EVorCommutationEnum.CheckU20v, "+20 В" },
      { EVorCommutationEnum.CheckUM15v, "-15 В" },
      { EVorCommutationEnum.standby, "Дежурный режим" },
      { EVorCommutationEnum.ILS, "ILS" },
      { EVorCommutationEnum.Single_RF, "ВЧ" },
      { EVorCommutationEnum.Pulses, "Пульсации" },
      { EVorCommutationEnum.Telephone, "Телефонный выход" },
      { EVorCommutationEnum.LfControl, "НЧ сигнал контроля" },
      { EVorCommutationEnum.LfLoc, "НЧ сигнал курса" },
      { EVorCommutationEnum.LfLocScaling, "НЧ масштабированный сигнал курса" },
      { EVorCommutationEnum.LfMarker, "НЧ сигнал маркера" },
      { EVorCommutationEnum.LfMarkerControl, "НЧ сигнал контроля маркера" },
      { EVorCommutationEnum.MarkerTelephone, "Телефонный выход маркера" },
      { EVorCommutationEnum.Rpm, "РПМ" },
      { EIlsCommutationEnum.Off, "Отключено" },
      { EIlsCommutationEnum.ILS, "ILS" },
      { EIlsCommutationEnum.radiosphere_loc, "Курс" },
      { EIlsCommutationEnum.Single_RF, "ВЧ" },
      { EIlsCommutationEnum.Pulses, "Пульсации" },
      { EIlsCommutationEnum.Telephone, "Телефонный выход" },
      { EIlsCommutationEnum.LfControl, "НЧ сигнал контроля" },
      { EIlsCommutationEnum.LfLoc, "НЧ сигнал курса" },
      { EIlsCommutationEnum.LfLocScaling, "НЧ масштабированный сигнал курса" },
      { EIlsCommutationEnum.LfGp, "НЧ сигнал глиссады" },
      { EIlsCommutationEnum.LfGpScaling, "НЧ масштабированный сигнал глиссады" },
      { EGeneratorCommutationEnum.Vor, "VOR" },
      { EGeneratorCommutationEnum.Single_RF, "ВЧ" },
      { EPowerDirectionEnum.Off, "Выключено" },
      { EPowerDirectionEnum.A, "А" },
      { EPowerDirectionEnum.B, "Б" },
      { EPowerDirectionEnum.Error, "Запрет (оба блока или ни одного)" },
      { EArincChannelEnum.Channel1, "Канал 1" },
      { EArincChannelEnum.Channel2, "Канал 2" },
      { EKitOutputEnum.Kit1, "Комплект 1" },
      { EKitOutputEnum.Kit2, "Комплект 2" },
      { ESourceIDEnum.Kit1, "Комплект 1" },
      { ESourceIDEnum.Kit2, "Комплект 2" },
      { ESourceIDEnum.UPA, "УПА" },
      { ESourceIDEnum.Pu, "ПУ" },
      { EInputSelectionEnum.Channel1ILS, "Канал 1 ILS" },
      { EInputSelectionEnum.Channel2ILS, "Канал 2 ILS" },
      { EInputSelectionEnum.Input1, "Вход 1" },
      { EInputSelectionEnum.Input2, "Вход 2" },
      { EInputSelectionEnum.OutputKit, "Выход комплекта" },
      { EInputSelectionEnum.RruKit, "Комплект РРУ" },
      { EModulationTypeEnum.No, "Нет" },
      { EModulationTypeEnum.Modulated, "Модуляция" },
      { EModulationTypeEnum.Fault, "Неисправность" },
    };

    /// <summary>
    /// The operator's name of an ASCD value; the value's own name where none is given.
    /// </summary>
    public static string GetDisplayName<T>(this T value) where T : struct, Enum
    {
      string name;
      // The value is boxed to Enum for the lookup. A value with no entry falls back to its member
      // name, or to its number when it has no named member: (EPowerDirectionEnum)99 gives "99".
      return Names.TryGetValue(value, out name) ? name : value.ToString();
    }
  }
}
