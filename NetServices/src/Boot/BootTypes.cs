using System;

namespace Net.Services.Drivers.Boot
{
  /// <summary>
  /// Result of a BOOT method (BOOT.Result, same values).
  /// </summary>
  public enum EResultEnum
  {
    OK = 0,
    Error = 1,
    AccessDenied = 2,
    ImageNotFound = 3,
    Incompatible = 4,
    BadImage = 5,
    NoSpace = 6
  }

  /// <summary>
  /// The loader answered a method with a result other than OK.
  /// </summary>
  public class BootException : Exception
  {
    public BootException(EResultEnum rc, string operation)
      : base(string.Format("{0}: {1}", operation, Describe(rc)))
    {
      Rc = rc;
      Operation = operation;
    }

    public EResultEnum Rc { get; }

    public string Operation { get; }

    public static string Describe(EResultEnum rc)
    {
      switch (rc)
      {
        case EResultEnum.Error: return "ошибка загрузчика";
        case EResultEnum.AccessDenied: return "доступ запрещён";
        case EResultEnum.ImageNotFound: return "образ не найден";
        case EResultEnum.Incompatible: return "образ не подходит к плате";
        case EResultEnum.BadImage: return "образ повреждён";
        case EResultEnum.NoSpace: return "нет места для образа";
        default: return rc.ToString();
      }
    }
  }

  /// <summary>
  /// What the loader holds under an image id: <see cref="Rc"/> OK and the image's header, or the
  /// reason there is none (ImageNotFound).
  /// </summary>
  public class BootImageInfo
  {
    public EResultEnum Rc { get; set; }

    public ImageHeaderEx Header { get; set; }
  }
}
