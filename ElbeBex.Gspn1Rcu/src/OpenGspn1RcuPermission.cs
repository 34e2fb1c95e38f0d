/*
 * Exported permission whose Name is the ID constant that the link classes test through the auth
 * service.
 */
using System.ComponentModel.Composition;
using ElbeBex.Core;

namespace ElbeBex.Gspn1Rcu
{
    [Export(typeof(UserPermission))]
    public class OpenGspn1RcuPermission : UserPermission
    {
        public const string ID = "OpenGspn1RcuPermission";

        public OpenGspn1RcuPermission()
        {
            Name = ID;
            DisplayName = "Доступ к центру управления ГСПН-1";
        }
    }
}
