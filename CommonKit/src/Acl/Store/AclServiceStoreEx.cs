/*
 * Extension methods that work out group tree relations from ParentGroupId by scanning a store's
 * Users and Groups. All of them except GetUserGroup and IsRootGroup are lazy iterators, so their
 * null checks and lookups run only when enumeration starts, not at the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CommonKit.Acl.Store
{
    public static class AclServiceStoreEx
    {
        /// <summary>
        /// Yields the parent first and walks up to the root. Example: c under b under a yields b,
        /// then a; a missing parent id throws from GroupGet during enumeration.
        /// </summary>
        public static IEnumerable<AclStoreGroup> GetAllParentGroups(this IAclServiceStore src, string gid)
        {
            var group = src.GroupGet(gid);
            string parentGroupId = group.ParentGroupId;

            if (parentGroupId == null)
            {
                yield break;
            }

            yield return src.GroupGet(parentGroupId);

            foreach (var parentGroup in GetAllParentGroups(src, parentGroupId))
            {
                yield return parentGroup;
            }
        }

        public static IEnumerable<AclStoreUser> GetUsersFromGroup(this IAclServiceStore src, string gid,
            bool recursive = false)
        {
            if (gid == null)
            {
                throw new ArgumentNullException("gid");
            }

            foreach (AclStoreUser user in src.Users)
            {
                if (AclRules.NameComparer.Equals(gid, user.ParentGroupId))
                {
                    yield return user;
                }
            }
            if (!recursive)
            {
                yield break;                
            }

            // In recursive mode, the direct users come first, then the direct users of every
            // descendant group found by GetSubGroups.
            foreach (AclStoreUser user in src.GetSubGroups(gid, true).SelectMany(group=>src.GetUsersFromGroup(group.Name, false)))
            {
                yield return user;
            }
        }

        /// <summary>
        /// Matches children case-insensitively. When recursive, it yields each child, then that
        /// child's descendants depth-first, before moving to the next child.
        /// </summary>
        public static IEnumerable<AclStoreGroup> GetSubGroups(this IAclServiceStore src, string gid,
            bool recursive = false)
        {
            if (gid == null)
            {
                throw new ArgumentNullException("gid");
            }

            foreach (AclStoreGroup group in src.Groups)
            {
                if (AclRules.NameComparer.Equals(gid, group.ParentGroupId))
                {
                    yield return group;
                    if (recursive)
                    {
                        foreach (AclStoreGroup subGroup in src.GetSubGroups(group.Name, true))
                        {
                            yield return subGroup;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the user's ParentGroupId; an unknown uid throws from UserGet.
        /// </summary>
        public static string GetUserGroup(this IAclServiceStore src, string uid)
        {
            return src.UserGet(uid).ParentGroupId;
        }

        public static bool IsRootGroup(this IAclServiceStore store, string gid)
        {
            // Compared case-insensitively, like every other name in the store.
            return AclRules.NameComparer.Equals(gid, store.RootUserGroup.Name);
        }
        
    }
}
