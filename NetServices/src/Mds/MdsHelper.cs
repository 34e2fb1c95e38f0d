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
      { EVorCommutationEnum.u5vl, "+5 В (низ)" },
      { EVorCommutationEnum.u15vl, "+15 В (низ)" },
      { EVorCommutationEnum.u20vl, "+20 В (низ)" },
      { EVorCommutationEnum.u_15vl, "-15 В (низ)" },
      { EVorCommutationEnum.u5vh, "+5 В (верх)" },
      { EVorCommutationEnum.u15vh, "+15 В (верх)" },
      { EVorCommutationEnum.u20vh, "+20 В (верх)" },
      { EVorCommutationEnum.u_15vh, "-15 В (верх)" },
      { EVorCommutationEnum.standby, "Дежурный режим" },
      { EVorCommutationEnum.ILS, "ILS" },
      { EIlsCommutationEnum.Off, "Отключено" },
      { EIlsCommutationEnum.ILS, "ILS" },
      { EIlsCommutationEnum.radiosphere_loc, "Курс" },
      { EPowerDirectionEnum.None, "Нет" },
      { EPowerDirectionEnum.A, "Сеть А" },
      { EPowerDirectionEnum.B, "Сеть Б" },
      { EPowerDirectionEnum.Reserve, "Резерв" },
      { EPowerDirectionEnum.Off, "Выключено" },
      { EPowerDirectionEnum.Not, "Нет питания" },
      { EPowerDirectionEnum.Error, "Ошибка" },
      { EPowerDirectionEnum.Disabled, "Запрещено" },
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
      return Names.TryGetValue(value, out name) ? name : value.ToString();
    }
  }
}
