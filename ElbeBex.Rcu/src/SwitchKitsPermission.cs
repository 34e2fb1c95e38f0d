/*
 * Declares a MEF-exported user permission named by the ID constant, which SwitchingKitsViewModel
 * checks before enabling kit switching.
 */
using System.ComponentModel.Composition;
using ElbeBex.Core;

namespace ElbeBex.Rcu
{
    [Export(typeof(UserPermission))]
    public class SwitchKitsPermission : UserPermission
    {
        public const string ID = "SwitchKitsPermission";
        public SwitchKitsPermission()
        {
            Name = ID;
            DisplayName = "Управление маяками (Включение/Выключение/Переключение)";
        }
    }
}
