/*
 * Declares the permission for burning and formatting devices, exported through MEF as a
 * UserPermission named by its ID constant.
 */
using System.ComponentModel.Composition;
using ElbeBex.Core;

namespace ElbeBex.Boot
{
  [Export(typeof(UserPermission))]
  public class BootloaderFormatPermission : UserPermission
  {
    public const string ID = "BootloaderFormatPermission";

    public BootloaderFormatPermission()
    {
      Name = ID;
      DisplayName = "Прошивка и форматирование устройств";
    }
  }
}
