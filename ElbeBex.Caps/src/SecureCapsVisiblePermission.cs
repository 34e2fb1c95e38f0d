/*
 * MEF-exported permission named by ID. CapsLink and CapsWindowViewModel check that ID before
 * showing the link and private keys.
 */
using System.ComponentModel.Composition;
using ElbeBex.Core;

namespace ElbeBex.Caps
{
    [Export(typeof(UserPermission))]
    public class SecureCapsVisiblePermission : UserPermission
    {
        public const string ID = "SecureCapsVisiblePermission";

        public SecureCapsVisiblePermission()
        {
            Name = ID;
            DisplayName = RS.SecureCapsVisiblePermission_SecureCapsVisiblePermission_DisplayName;
        }
    }
}
