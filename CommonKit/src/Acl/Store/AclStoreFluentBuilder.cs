/*
 * Fluent builder that queues store changes and applies them in Build. A stack of group ids,
 * starting with the root, tracks the current group. OpenGroup and AddUser capture the top of the
 * stack at call time, but the store is touched only when Build runs the queued actions in order.
 */
using CommonKit.Acl.Resources;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CommonKit.Acl.Store
{
    public static class BuilderHelper
    {
        public static AclStoreFluentBuilder CreateBuiler(this IAclServiceStore store)
        {
            return new AclStoreFluentBuilder(store);
        }
    }

    public class AclStoreFluentBuilder
    {
        private readonly IAclServiceStore _store;
        Stack<string> _groups = new Stack<string>();
        readonly List<Action> _buildActions = new List<Action>();

        public AclStoreFluentBuilder(IAclServiceStore store)
        {
            _store = store;
            _groups.Push(store.RootUserGroup.Name);
        }

        public AclStoreFluentBuilder OpenGroup(string gid, string displayName = null)
        {
            string parent = _groups.Peek();
            // When displayName is omitted, the group shows its own id.
            _buildActions.Add(() => { _store.GroupSave(new AclStoreGroup() {ParentGroupId = parent, DisplayName = displayName??gid, Name = gid}); });
            _groups.Push(gid);
            return this;
        }

        /// <summary>
        /// The queued user gets a random GUID as PasswordHash and no plain password; Union with the
        /// empty default claim list drops duplicate claims.
        /// </summary>
        public AclStoreFluentBuilder AddUser(string uid, params string[] claims)
        {
            string parent = _groups.Peek();
            _buildActions.Add(() =>
            {
                AclStoreUser user = new AclStoreUser()
                {
                    DisplayName = uid,
                    Name = uid,
                    ParentGroupId = parent,
                    PasswordHash = Guid.NewGuid().ToString(),
                    Password = null, //hide passwords
                };
                user.Claims = new List<string>(user.Claims.Union(claims));
                _store.UserSave(user);
            });
            return this;
        }

        /// <summary>
        /// The user is looked up only at Build time, so it must be added earlier in the queue or
        /// already exist in the store.
        /// </summary>
        public AclStoreFluentBuilder Access(string uid, params string[] permissionIds)
        {
            _buildActions.Add(() =>
            {
                AclStoreUser user = _store.UserGet(uid);
                user.Claims = new List<string>(user.Claims.Union(permissionIds));
                _store.UserSave(user);
            });
            return this;
        }

        /// <summary>
        /// The name check is an ordinal, case-sensitive comparison, and the stack is popped before
        /// it, so a mismatch throws after the pop.
        /// </summary>
        public AclStoreFluentBuilder CloseGroup(string ensureClosingGroup)
        {
            string closed = _groups.Pop();
            if (closed != ensureClosingGroup)
            {
                throw new ArgumentException($"Wrong closing group name: '{closed}'!='{ensureClosingGroup}' ");
            }

            return this;
        }

        public AclStoreFluentBuilder CloseGroup()
        {
            string closed = _groups.Pop();
            return this;
        }

        /// <summary>
        /// Runs every queued action in order; calling Build again replays them all against the same
        /// store.
        /// </summary>
        public IAclServiceStore Build()
        {
            foreach (Action action in _buildActions)
            {
                action();
            }
            return _store;
        }
    }
}
