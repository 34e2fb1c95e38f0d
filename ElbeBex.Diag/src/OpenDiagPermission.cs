/*
 * Two MEF-exported UserPermission entries, each with a constant ID used as its Name and a display
 * name: one for opening device diagnostics and one for the private diagnostic access.
 */
using ElbeBex.Core;

namespace ElbeBex.Diag {
    using System.ComponentModel.Composition;

    [Export(typeof(UserPermission))]
    public class OpenDiagPermission : UserPermission {
        /// <summary>
        /// The constant lets code refer to the permission without creating an instance.
        /// </summary>
        public const string ID = "OpenDiagPermission";

        public OpenDiagPermission() {
            Name = ID;
            DisplayName = DiagRS.OpenDiagPermission_OpenDiagPermission_DisplayName;
        }
    }

    [Export(typeof(UserPermission))]
    public class OpenPrivateDiagPermission : UserPermission
    {
        public const string ID = "OpenPrivateDiagPermission";

        public OpenPrivateDiagPermission()
        {
            Name = ID;
            DisplayName = "Доступ к служебной диагностике устройства";
        }
    }
}
