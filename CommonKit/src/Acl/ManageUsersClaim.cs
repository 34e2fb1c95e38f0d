/*
 * Claim with the fixed id "users-edit", kept as a constant so callers can use it without an
 * instance; its display text comes from resources.
 */
using CommonKit.Acl.Resources;

namespace CommonKit.Acl
{
    public class ManageUsersClaim : IClaim
    {
        public const string Name = "users-edit";
        public string Id => Name;

        public string DisplayName => AclMessages.ManageUsersPermission_Title;

        public string Desc => AclMessages.ManageUsersPermission_Desc;
    }
}
