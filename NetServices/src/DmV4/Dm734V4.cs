/*
 * Maps each DM-734 value enum to a Russian display text (GetDisplayName) and to the Dm734Status it
 * is shown with (ToDmRating), as extension methods. Each mapping is a switch or a comparison whose
 * fallback branch takes the remaining named values and any out-of-range integer cast into the
 * enum, so no input throws. NavigationComplexConfig.KitStateValue pairs a kit status with its text
 * through GetDisplayName.
 */
using System.Threading.Tasks;

namespace Net.Services.DmV4
{
  /// <summary>
  /// Display texts of the DM-734 values and the status each is shown with.
  /// </summary>
  public static class Dm734V4
  {
    public static string GetDisplayName(this EDMRatingEnum x)
    {
      switch (x)
      {
        case EDMRatingEnum.Ok: return "Норма";
        case EDMRatingEnum.Warning: return "Предупреждение";
        case EDMRatingEnum.Fault: return "Авария";
        // NotConnected (2) has no case of its own and lands here together with out-of-range
        // values.
        default: return "Не определено";
      }
    }

    public static string GetDisplayName(this EComplexStateEnum x)
    {
      switch (x)
      {
        case EComplexStateEnum.Off: return "Выключен";
        case EComplexStateEnum.On: return "Включен";
        case EComplexStateEnum.On1Action: return "Включение комплекта 1";
        case EComplexStateEnum.On2Action: return "Включение комплекта 2";
        case EComplexStateEnum.OffAction: return "Выключение";
        // None (7) and the unnamed values 5 and 6 all read as not defined.
        default: return "Не определено";
      }
    }

    public static string GetDisplayName(this EKitStateEnum x)
    {
      switch (x)
      {
        case EKitStateEnum.Off: return "Выключен";
        case EKitStateEnum.On: return "Включен";
        case EKitStateEnum.Reserve: return "Резерв";
        default: return "Не определено";
      }
    }

    public static string GetDisplayName(this ELightRatingEnum x)
    {
      switch (x)
      {
        case ELightRatingEnum.Off: return "Отключено";
        case ELightRatingEnum.AllRed: return "Норма";
        case ELightRatingEnum.Error: return "Неисправность";
        // The fallback is the alarm text, so NoLight (3) and any out-of-range value both show as
        // an alarm rather than as not defined.
        default: return "Авария";
      }
    }

    public static string GetDisplayName(this ELinkStateEnum x)
    {
      switch (x)
      {
        case ELinkStateEnum.Online_OK: return "Есть";
        case ELinkStateEnum.Online_Error: return "Плохое качество";
        // Offline (0) and any out-of-range value share the no-link text.
        default: return "Нет связи";
      }
    }

    public static string GetDisplayName(this EMode2Enum x)
    {
      return x == EMode2Enum.RC ? "ДУ" : "МУ";
    }

    public static string GetDisplayName(this ENavComplexKitStatusEnum x)
    {
      switch (x)
      {
        case ENavComplexKitStatusEnum.ENavComplexKitOFF: return "Выключен";
        case ENavComplexKitStatusEnum.ENavComplexKitOK: return "Норма";
        case ENavComplexKitStatusEnum.ENavComplexKitWarning: return "Предупреждение";
        default: return "Авария";
      }
    }

    public static string GetDisplayName(this IPReasonEnum x)
    {
      switch (x)
      {
        case IPReasonEnum.Ok: return "Норма";
        case IPReasonEnum.NotResponding: return "Нет связи";
        // NotAssigned (2) and any out-of-range value both read as port not assigned.
        default: return "Порт не назначен";
      }
    }

    public static string GetDisplayName(this Dm734Status x)
    {
      switch (x)
      {
        case Dm734Status.Ok: return "Норма";
        case Dm734Status.Warning: return "Предупреждение";
        case Dm734Status.Error: return "Авария";
        default: return "Не определено";
      }
    }

    public static Dm734Status ToDmRating(this EDMRatingEnum x)
    {
      switch (x)
      {
        case EDMRatingEnum.Ok: return Dm734Status.Ok;
        case EDMRatingEnum.Warning: return Dm734Status.Warning;
        case EDMRatingEnum.Fault: return Dm734Status.Error;
        default: return Dm734Status.Unknown;
      }
    }

    public static Dm734Status ToDmRating(this EComplexStateEnum x)
    {
      // Only None is Unknown; every other value is Ok, including Off, the switching states and
      // out-of-range values such as 5, so the object's state never raises a warning here.
      return x == EComplexStateEnum.None ? Dm734Status.Unknown : Dm734Status.Ok;
    }

    public static Dm734Status ToDmRating(this EKitStateEnum x)
    {
      return x == EKitStateEnum.None ? Dm734Status.Unknown : Dm734Status.Ok;
    }

    public static Dm734Status ToDmRating(this ELightRatingEnum x)
    {
      switch (x)
      {
        // Barrier off and normal are both Ok; only Error warns, and NoLight or anything else is an
        // alarm.
        case ELightRatingEnum.Off:
        case ELightRatingEnum.AllRed: return Dm734Status.Ok;
        case ELightRatingEnum.Error: return Dm734Status.Warning;
        default: return Dm734Status.Error;
      }
    }

    public static Dm734Status ToDmRating(this ELinkStateEnum x)
    {
      switch (x)
      {
        case ELinkStateEnum.Online_OK: return Dm734Status.Ok;
        case ELinkStateEnum.Online_Error: return Dm734Status.Warning;
        default: return Dm734Status.Error;
      }
    }

    /// <summary>Local control is a warning: the centre cannot switch the beacon.</summary>
    public static Dm734Status ToDmRating(this EMode2Enum x)
    {
      return x == EMode2Enum.RC ? Dm734Status.Ok : Dm734Status.Warning;
    }

    public static Dm734Status ToDmRating(this ENavComplexKitStatusEnum x)
    {
      switch (x)
      {
        // A switched-off kit is shown as Unknown, not Ok, so it stands apart from a working kit.
        case ENavComplexKitStatusEnum.ENavComplexKitOFF: return Dm734Status.Unknown;
        case ENavComplexKitStatusEnum.ENavComplexKitOK: return Dm734Status.Ok;
        case ENavComplexKitStatusEnum.ENavComplexKitWarning: return Dm734Status.Warning;
        default: return Dm734Status.Error;
      }
    }

    public static Dm734Status ToDmRating(this IPReasonEnum x)
    {
      // NotResponding and NotAssigned both map to Error; there is no warning level.
      return x == IPReasonEnum.Ok ? Dm734Status.Ok : Dm734Status.Error;
    }

    public static Task<QueryResult<HistoryRecordEx>> QueryHistory(this IDmV4 dm, HistoryQueryVer1 query, int skip, int take)
    {
      // The interface's own QueryHistory wins over this extension in overload resolution, so this
      // call goes to the implementation and does not recurse.
      return dm.QueryHistory(query, skip, take);
    }
  }
}
