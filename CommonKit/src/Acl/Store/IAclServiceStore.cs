/*
 * Storage contract for users and groups: enumerating them, looking them up by id, checking
 * existence, saving one or many users, and deletes that report their outcome as a bool.
 */
using System.Collections.Generic;

namespace CommonKit.Acl.Store
{
    public interface IAclServiceStore
    {
        IEnumerable<AclStoreUser> Users { get; }
        IEnumerable<AclStoreGroup> Groups { get; }
        AclStoreGroup RootUserGroup { get; }

        AclStoreUser UserGet(string uid);
        AclStoreGroup GroupGet(string gid);
        bool UserExist(string uid);
        bool GroupExist(string gid);

        void UserSave(AclStoreUser user);
        void UserSaveRange(IEnumerable<AclStoreUser> users);
        void GroupSave(AclStoreGroup group);
        bool UserDelete(string uid);
        bool GroupDelete(string gid);
    }
}
