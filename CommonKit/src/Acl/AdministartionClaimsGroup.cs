/*
 * Claims group with the fixed id "admin", whose title and description come from localized
 * resources and whose claims are assigned by callers.
 */
using System.Collections.Generic;
using CommonKit.Acl.Resources;

namespace CommonKit.Acl
{
    public class AdministartionClaimsGroup : IClaimsGroup
    {
        public string Id => "admin";

        public string DisplayName => AclMessages.AdministartionPermissionGroup_Title;

        public string Desc => AclMessages.AdministartionPermissionGroup_Desc;

        public IEnumerable<IClaim> Claims { get; set; }
    }
}
