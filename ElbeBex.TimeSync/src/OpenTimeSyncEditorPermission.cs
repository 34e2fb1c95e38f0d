/*
 * Exports, through MEF, a user permission named by the ID constant, with a localized display
 * title.
 */
using System.ComponentModel.Composition;
using ElbeBex.Core;

namespace ElbeBex.TimeSync {
    [Export(typeof (UserPermission))]
    public class OpenTimeSyncEditorPermission: UserPermission {
        public OpenTimeSyncEditorPermission() {
            Name = ID;
#pragma warning disable
            DisplayName = RS.OpenTimeSyncEditorPermission_OpenTimeSyncEditorPermission_Title;
#pragma warning restore
        }

        /// <summary>
        /// TimeSyncDeviceLink.CheckDevice passes this same text as a string literal, so renaming it
        /// here breaks that check.
        /// </summary>
        public const string ID = "OpenTimeSyncEditorPermission";
    }
}
