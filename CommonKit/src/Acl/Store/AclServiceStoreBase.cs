/*
 * Base for ACL stores. It holds users and groups in two dictionaries keyed by Name under the
 * case-insensitive NameComparer and forwards each change to abstract Internal* hooks that
 * subclasses implement for persistence. A subclass must call InternalInit from its constructor,
 * since the caches and the root group come from it. Saves update or insert by name. GroupDelete
 * cascades through the tree built from ParentGroupId, using the AclServiceStoreEx helpers to find
 * members and child groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonKit.Acl.Resources;

namespace CommonKit.Acl.Store
{
    public abstract class AclServiceStoreBase : IAclServiceStore
    {
        private string _rootGroupId;
        private bool _isInit;

        #region Private

        protected abstract void InternalGroupCreate(AclStoreGroup group);

        protected abstract void InternalGroupUpdate(AclStoreGroup group);

        protected abstract void InternalUserCreate(AclStoreUser user);

        protected abstract void InternalUserUpdate(AclStoreUser user);

        protected abstract void InternalUserDelete(string uid);

        protected abstract void InternalGroupDelete(string gid);

        /// <summary>
        /// Keys compare without regard to case, so "Root" and "root" name the same user.
        /// </summary>
        private readonly Dictionary<string, AclStoreUser> _usersCache =
            new Dictionary<string, AclStoreUser>(AclRules.NameComparer);

        private readonly Dictionary<string, AclStoreGroup> _groupsCache =
            new Dictionary<string, AclStoreGroup>(AclRules.NameComparer);

        #endregion

        protected AclServiceStoreBase()
        {
        }

        /// <summary>
        /// Loads the initial data and finds the root group. Duplicate names, including ones that
        /// differ only in case, make Dictionary.Add throw ArgumentException. Zero groups, or
        /// several, with a null ParentGroupId throw ArgumentNullException. Example: groups users
        /// and admins both without a parent fail, and the message lists users,admins.
        /// </summary>
        protected void InternalInit(IEnumerable<AclStoreUser> users, IEnumerable<AclStoreGroup> groups)
        {
            if (users == null)
            {
                throw new ArgumentNullException(nameof(users));
            }

            if (groups == null)
            {
                throw new ArgumentNullException(nameof(groups));
            }

            foreach (AclStoreUser user in users)
            {
                _usersCache.Add(user.Name, user);
            }

            foreach (AclStoreGroup group in groups)
            {
                _groupsCache.Add(group.Name, group);
            }

            AclStoreGroup[] roots =
                _groupsCache.Values
                    .Where(a => a.ParentGroupId == null)
                    .ToArray();
            if (roots.Length == 0)
            {
                throw new ArgumentNullException(string.Format(AclMessages.AclServiceStoreBase_Init_RootNotExist, nameof(AclStoreGroup.ParentGroupId)));
            }
            if (roots.Length > 1)
            {
                throw new ArgumentNullException(string.Format(
                    AclMessages.AclServiceStoreBase_Init_ManyRootError, nameof(AclStoreGroup.ParentGroupId), 
                    string.Join(",",roots.Select(a=>a.Name))));
            }

            _rootGroupId = roots.First().Name;
            _isInit = true;
        }

        public IEnumerable<AclStoreUser> Users
        {
            // Returns a copied array, so callers such as GroupDelete can delete users while
            // walking the result.
            get { return _usersCache.Values.ToArray(); }
        }

        public AclStoreUser UserGet(string uid)
        {
            AclStoreUser user;
            if (!_usersCache.TryGetValue(uid, out user))
            {
                throw new ArgumentException($"User '{uid}' not found");
            }
            return user;   
        }

        public AclStoreGroup GroupGet(string gid)
        {
            AclStoreGroup ret;
            if (!_groupsCache.TryGetValue(gid, out ret))
            {
                throw new ArgumentException($"Group '{gid}' not found");
            }
            return ret;
        }

        public AclStoreGroup RootUserGroup
        {
            get { return _groupsCache[_rootGroupId]; }
        }

        public bool UserExist(string uid)
        {
            return _usersCache.ContainsKey(uid);
        }

        public bool GroupExist(string gid)
        {
            if (gid == null)
            {
                throw new ArgumentNullException(nameof(gid));
            }
            return _groupsCache.ContainsKey(gid);
        }

        /// <summary>
        /// Replaces the entry when the name exists and otherwise adds it, then calls the matching
        /// hook after the cache has changed; ParentGroupId is stored as given.
        /// </summary>
        public void GroupSave(AclStoreGroup group)
        {
            if (_groupsCache.ContainsKey(group.Name))
            {
                _groupsCache[group.Name] = group;
                InternalGroupUpdate(group);
            }
            else
            {
                _groupsCache.Add(group.Name,group);
                InternalGroupCreate(group);
            }
        }

        public bool UserDelete(string uid)
        {
            if (uid == null)
            {
                throw new ArgumentNullException(nameof(uid));
            }

            // The hook runs only when the cache held the user, so a missing uid returns false with
            // no persistence call.
            if (_usersCache.Remove(uid))
            {
                InternalUserDelete(uid);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes the group's direct users, then each direct child group recursively, then the
        /// group itself. Example: deleting a, whose child b holds user u, removes a's users, then
        /// u, then b, then a. The root group is refused.
        /// </summary>
        public bool GroupDelete(string gid)
        {
            if (gid == null)
            {
                throw new ArgumentNullException(nameof(gid));
            }

            if (AclRules.NameComparer.Equals(gid, RootUserGroup.Name))
            {
                throw new ArgumentException("Can't delete root group");
            }

            // ToArray materialises the lists before deleting, because the lazy helpers read the
            // caches that the deletes change; for groups, the live Values collection would
            // otherwise change during enumeration.
            foreach (AclStoreUser user in this.GetUsersFromGroup(gid).ToArray())
            {
                UserDelete(user.Name);
            }

            foreach (AclStoreGroup group in this.GetSubGroups(gid).ToArray())
            {
                GroupDelete(group.Name);
            }

            // The cascade has already run even when gid is absent here, and in that case the
            // method returns false.
            if (_groupsCache.Remove(gid))
            {
                InternalGroupDelete(gid);
                return true;
            }
            else
            {
                return false;
            }
        }

        public void UserSave(AclStoreUser user)
        {
            if (user == null)
            {
                throw new ArgumentNullException(nameof(user));
            }

            // An existing name is updated in the cache before its hook runs. A new user goes to
            // InternalUserCreate first, so a hook that throws leaves the cache without the user.
            if (_usersCache.ContainsKey(user.Name))
            {
                _usersCache[user.Name] = user;
                InternalUserUpdate(user);
            }
            else
            {
                InternalUserCreate(user);
                _usersCache.Add(user.Name, user);
            }
        }

        /// <summary>
        /// Saves one user at a time; an exception stops the loop, and the users saved before it
        /// stay saved.
        /// </summary>
        public virtual void UserSaveRange(IEnumerable<AclStoreUser> users)
        {
            foreach (AclStoreUser user in users)
            {
                UserSave(user);
            }
        }

        public IEnumerable<AclStoreGroup> Groups
        {
            // Unlike Users, this is the live dictionary view, so adding or removing groups while
            // enumerating it throws InvalidOperationException.
            get { return _groupsCache.Values; }
        }

        #region helper types
        /// <summary>
        /// Pair of user and group names compared without regard to case. GetHashCode uses the same
        /// case-insensitive hashing so equal keys hash alike; a null part hashes to 0, and the user
        /// hash is multiplied by 397 before the XOR.
        /// </summary>
        public struct UserGroupKey : IEquatable<UserGroupKey>
        {
            public readonly string User;
            public readonly string Group;

            public bool Equals(UserGroupKey other)
            {
                return string.Equals(User, other.User, StringComparison.InvariantCultureIgnoreCase)
                    && string.Equals(Group, other.Group, StringComparison.InvariantCultureIgnoreCase);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    return ((User != null ? StringComparer.InvariantCultureIgnoreCase.GetHashCode(User) : 0) * 397) 
                        ^ (Group != null ? StringComparer.InvariantCultureIgnoreCase.GetHashCode(Group) : 0);
                }
            }

            public static bool operator ==(UserGroupKey left, UserGroupKey right)
            {
                return left.Equals(right);
            }

            public static bool operator !=(UserGroupKey left, UserGroupKey right)
            {
                return !left.Equals(right);
            }

            public UserGroupKey(string user, string group)
            {
                User = user;
                Group = group;
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                return obj is UserGroupKey && Equals((UserGroupKey)obj);
            }

            public override string ToString()
            {
                return $"[{User}:{Group}]";
            }
        }

        #endregion
    }
}
