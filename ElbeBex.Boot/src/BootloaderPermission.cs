/*
 * Declares the permission for burning devices, exported through MEF as a UserPermission whose Name
 * is its ID constant.
 */
using System.ComponentModel.Composition;
using ElbeBex.Core;

namespace ElbeBex.Boot
{
  [Export(typeof(UserPermission))]
  public class BootloaderPermission : UserPermission
  {
    public const string ID = "BootloaderPermission";

    public BootloaderPermission()
    {
      Name = ID;
      DisplayName = "Прошивка устройств";
    }
  }
}
