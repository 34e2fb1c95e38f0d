/*
 * Declares the permission, exported to MEF as UserPermission, that ShellViewModel checks before it
 * opens the settings dialog.
 */
namespace ElbeBex.View
{
    using ElbeBex.Core;
    using System.ComponentModel.Composition;

    [Export(typeof (UserPermission))]
    public class OpenSettingsPermission : UserPermission
    {
        public const string ID = "OpenSettingsPermission";

        public OpenSettingsPermission()
        {
            // Name takes the same ID string that ShellViewModel passes to Accept.
            Name = ID;
            DisplayName = Properties.Resources.OpenSettingsPermission_OpenSettingsPermission_Access_To_Program_Settings;
        }
    }
} 
