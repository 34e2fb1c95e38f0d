/*
 * Storage records for users and groups, linked into a tree by ParentGroupId naming the parent
 * group; a null parent marks the root group.
 */
using System;
using System.Collections.Generic;

namespace CommonKit.Acl.Store
{
    public class AclStoreSubject
    {
        public string Name { get; set; }
        public string ParentGroupId { get; set; }
        public string DisplayName { get; set; }
        public DateTime CreatedAt { get; set; }
        public string CreatedBy { get; set; }
    }

    public class AclStoreGroup : AclStoreSubject
    {
    }

    public class AclStoreUser : AclStoreSubject
    {
        public AclStoreUser()
        {
            // Starts as an empty list, so code that unions new claims into Claims works on a fresh
            // user.
            Claims = new List<string>();
        }

        public List<string> Claims { get; set; }
        public string PasswordHash { get; set; }
        public string Password { get; set; }
        public AclLastAction LastAction { get; set; }
    }
}
