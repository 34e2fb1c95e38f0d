/*
 * Declares the permission exported to MEF as a UserPermission; EventToolLink checks its ID through
 * IAuthService to decide whether the journal tool is available.
 */
using System.ComponentModel.Composition;
using ElbeBex.Core;
using ElbeBex.Events.Properties;

namespace ElbeBex.Events
{
    [Export( typeof( UserPermission ) )]
    public class OpenEventPermission : UserPermission
    {
        public const string ID = "OpenEventPermission";
        public OpenEventPermission()
        {
            Name = ID;
            DisplayName = Resources.OpenEventPermission_OpenEventPermission_Access_to_the_message_log;
        }
    }
}
