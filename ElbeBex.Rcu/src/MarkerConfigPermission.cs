/*
 * Exports, through MEF, the user permission whose ID controls whether MarkerConfigViewModel allows
 * marker configuration editing.
 */
using System.ComponentModel.Composition;
using ElbeBex.Core;

namespace ElbeBex.Rcu
{
    [Export(typeof(UserPermission))]
    public class MarkerConfigPermission : UserPermission
    {
        public const string ID = "ConfigMarkerPermission";

        public MarkerConfigPermission()
        {
            Name = ID;
            DisplayName = "Доступ к настройкам маркера";
        }
    }
}
