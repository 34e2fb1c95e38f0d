/*
 * Declares a MEF-exported UserPermission whose Name is the ID constant, so permission checks
 * elsewhere can refer to control-centre access by that string.
 */
using System.ComponentModel.Composition;
using ElbeBex.Core;

namespace ElbeBex.Rcu
{
    [Export(typeof(UserPermission))]
    public class OpenRcuPermission : UserPermission
    {
        public const string ID = "OpenRcuPermission";

        public OpenRcuPermission()
        {
            Name = ID;
            DisplayName = "Доступ к центрам управления";
        }
    }
}
