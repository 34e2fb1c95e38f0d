/*
 * Declares two permissions for the host, each exported through MEF as a UserPermission. Each one's
 * Name is its own class name, held in its ID constant so that other code can refer to it; its
 * DisplayName comes from localized resources.
 */
using System.ComponentModel.Composition;
using ElbeBex.Core;

namespace ElbeBex.DmRcu
{
    [Export(typeof(UserPermission))]
    public class OpenDmRcuPermission: UserPermission
    {
        public OpenDmRcuPermission()
        {
            Name = ID;
            DisplayName = DmsRS.OpenDmRcuPermission_OpenDmRcuPermission_DMAccess;
        }

        /// <summary>
        /// Set to the class name through nameof, so renaming the class also changes the stored
        /// permission name.
        /// </summary>
        public const string ID = nameof(OpenDmRcuPermission);
    }

    [Export(typeof(UserPermission))]
    public class DmRcuClearHistoryPermission: UserPermission
    {
        public DmRcuClearHistoryPermission()
        {
            this.Name = ID;
            DisplayName = DmsRS.DmRcuClearHistoryPermission_DmRcuClearHistoryPermission;
        }

        public const string ID = nameof(DmRcuClearHistoryPermission);
        
    }
}
