/*
 * In-memory ACL store seeded with one root group, users, and no users. Every persistence hook is
 * empty, so saves and deletes live only in the base class caches and are gone once the instance
 * is.
 */
using CommonKit.Acl.Resources;

namespace CommonKit.Acl.Store
{
    public class AclServiceMemoryStore : AclServiceStoreBase
    {
        public AclServiceMemoryStore()
        {
            // ParentGroupId null makes this the single root that InternalInit requires.
            AclStoreGroup usersGroup = new AclStoreGroup()
            {
                DisplayName = "Users",
                Name = "users",
                ParentGroupId = null
            };

            InternalInit(
                new AclStoreUser[]
                {
                },
                new[] { usersGroup });
        }

        protected override void InternalGroupCreate(AclStoreGroup @group)
        {
        }


        protected override void InternalGroupUpdate(AclStoreGroup @group)
        {
        }

        protected override void InternalUserCreate(AclStoreUser user)
        {
        }

        protected override void InternalUserUpdate(AclStoreUser user)
        {
        }

        protected override void InternalUserDelete(string uid)
        {
        }

        protected override void InternalGroupDelete(string gid)
        {
        }
    }
}
