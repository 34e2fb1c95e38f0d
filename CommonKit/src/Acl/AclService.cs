/*
 * Manages users, groups and their claims on top of an IAclServiceStore, and tracks which users are
 * online. The constructor checks the whole store first and throws if it is inconsistent. Each
 * public operation then runs a fixed chain of Verify* checks under a ReaderWriterLockSlim. The
 * caller, subjectUid, must hold the user-management claim and may only act inside its own group or
 * the groups below it. Mutating calls do their checks under an upgradeable read lock and upgrade
 * to a write lock only for the store change. User actions pushed through ActionListener are kept
 * in memory to compute online status and are written back to the store in Dispose.
 */
using CommonKit.Acl.Resources;
using CommonKit.Acl.Store;
using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Threading;
using static CommonKit.Acl.AclRules;

// ReSharper disable ParameterHidesMember

namespace CommonKit.Acl
{
    public class AclService : IAclService, IDisposable
    {
        /// <summary>
        /// Backing store for users and groups. It is set once in the constructor and is read and
        /// written only while _rwLockSlim is held.
        /// </summary>
        private readonly IAclServiceStore _store;
        /// <summary>
        /// Claim groups passed to the constructor, plus the administration group that is always
        /// appended after them. VerifyClaimExist and GetUserClaims search this list, and Claims
        /// exposes it.
        /// </summary>
        private readonly List<IClaimsGroup> _claimsGroups = new List<IClaimsGroup>();
        /// <summary>
        /// Recursion is required because GetUsersTree and GetGroup already hold the read lock when
        /// they call GetGroupAndUsers, which enters the read lock again. A non-recursive lock would
        /// throw on that second entry.
        /// </summary>
        private readonly ReaderWriterLockSlim _rwLockSlim = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        /// <summary>
        /// Latest action per user name, filled from the subject by SetOnline. IsOnline and
        /// GetLastAction read it, and SaveActionsToStore persists it. A concurrent dictionary is
        /// used so pushes need no lock.
        /// </summary>
        private readonly ConcurrentDictionary<string, UserAction> _lastUserActions = new ConcurrentDictionary<string, UserAction>();
        /// <summary>
        /// Exposed as ActionListener so outside code can push UserAction values. The constructor's
        /// subscription forwards each value to SetOnline.
        /// </summary>
        private readonly Subject<UserAction> _userActionsSubject = new Subject<UserAction>();
        private readonly IDisposable _userActionSubscribe;

        /// <summary>
        /// Claim checked by VerifyAdminAccess. Holding its Id is what lets a user call the
        /// administrative operations.
        /// </summary>
        private static readonly IClaim EditUsersClaim = new ManageUsersClaim();
        
        /// <summary>
        /// Fills the claim groups, then validates the store; an inconsistent store makes
        /// construction throw. Only after validation does it subscribe the action stream, so a
        /// failed constructor leaves no live subscription. A null groups argument just means the
        /// administration group is the only claim group.
        /// </summary>
        public AclService(IAclServiceStore store, IEnumerable<IClaimsGroup> groups = null)
        {
            if (store == null) throw new ArgumentNullException(nameof(store));
            
            if (groups != null)_claimsGroups.AddRange(groups);
            // Appended after the caller's groups so the management claim is always registered.
            // Without it, VerifyClaimExist would reject that claim and it could not be granted to
            // other users.
            _claimsGroups.Add(new AdministartionClaimsGroup { Claims = new[] { EditUsersClaim } });
            _store = store;
            ValidateStore(_store);
            _userActionSubscribe = _userActionsSubject.Subscribe(SetOnline);
        }

        #region User action

        /// <summary>
        /// Window within which a user's last recorded action still counts as online.
        /// </summary>
        private static readonly TimeSpan OnlineDateTime = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Online means an action was pushed for this user name less than 10 seconds ago, measured
        /// with local DateTime.Now. For example, an action from 9 seconds ago gives true, and one
        /// from exactly 10 seconds ago gives false. A user with no pushed action since this service
        /// was created is never online, whatever the store holds.
        /// </summary>
        private bool IsOnline(AclStoreUser aclStoreUser)
        {
            if (!_lastUserActions.TryGetValue(aclStoreUser.Name, out var action)) return false;
            if (DateTime.Now - action.DateTime < OnlineDateTime) return true;
            return false;
        }
        /// <summary>
        /// Overwrites any earlier entry for the same user name, so only the most recently pushed
        /// action is kept. The updater ignores the old value.
        /// </summary>
        private void SetOnline(UserAction action) => _lastUserActions.AddOrUpdate(action.UserName, action,
            (s, time) => action);

        /// <summary>
        /// Prefers the in-memory action because it is newer than the store's LastAction. The store
        /// copy is refreshed only when SaveActionsToStore runs at Dispose.
        /// </summary>
        private AclLastAction GetLastAction(AclStoreUser aclStoreUser)
        {
            if (_lastUserActions.TryGetValue(aclStoreUser.Name, out var value))
            {
                return new AclLastAction {Address = value.UserAddress, DateTime = value.DateTime};
            }

            return aclStoreUser.LastAction;
        }
        #endregion
        #region Validate store

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Runs the checks in dependency order and throws on the first failure. Passwords are
        /// migrated first. Group names must be unique before connectivity builds a dictionary keyed
        /// by name, because ToDictionary throws on a repeated key. Users are checked last because
        /// their parent check needs the group list.
        /// </summary>
        private void ValidateStore(IAclServiceStore store)
        {
            Log.Info("Begin user store validation");
            CheckUserPasswords(store);
            ValidateStoreGroupUnique(store);
            ValidateStoreGroupParentsExist(store);
            ValidateGroupConnectivity(store);

            ValidateStoreUserUnique(store);
            ValidateStoreUserParentsExist(store);
            Log.Info("User store validation success");
        }

        /// <summary>
        /// Hashes any plaintext Password, clears it and saves the user, so plaintext is replaced in
        /// the store on the first start. The migration must run before the hash check. Otherwise a
        /// user that has only a plaintext password would fail the non-blank PasswordHash check.
        /// </summary>
        private void CheckUserPasswords(IAclServiceStore store)
        {
            Log.Trace("Validate users passwords hashes");
            foreach (var aclStoreUser in store.Users)
            {
                if(aclStoreUser.Password!=null)
                {
                    Log.Warn("Generate new password hash for user '{0}'", aclStoreUser.Name);
                    aclStoreUser.PasswordHash = PasswordHash.CreateHash(aclStoreUser.Password);
                    aclStoreUser.Password = null;
                    store.UserSave(aclStoreUser);
                }

                if(string.IsNullOrWhiteSpace(aclStoreUser.PasswordHash))
                {
                    Log.Error("User '{0}' password hash field is null or white space.", aclStoreUser.Name);
                    throw new AclArgumentException(string.Format(Resources.AclMessages.AclService_CheckUserPasswords, nameof(AclStoreUser.PasswordHash), aclStoreUser.Name), nameof(AclStoreUser.PasswordHash));
                }
            }
        }


        /// <summary>
        /// Collects every user whose ParentGroupId is not the name of a group, compared with
        /// NameComparer. It logs all of them, but the thrown exception names only the first one.
        /// </summary>
        private static void ValidateStoreUserParentsExist(IAclServiceStore store)
        {
            var uniqGids = new HashSet<string>(store.Groups.Select(a => a.Name), NameComparer);
            var err = store.Users.Where(a => !uniqGids.Contains(a.ParentGroupId)).ToArray();
            if (err.Any())
            {
                var errt = err.Select(a => $"user '{a.Name}' with not exist parent '{a.ParentGroupId}'\n");
                Log.Error("User store validation error: " + string.Concat(errt));
                var errm = string.Concat(err.Select(a => string.Format(AclMessages.AclService_ValidateStoreUserParentsExist, a.Name, a.ParentGroupId)));
                throw new AclGroupNotFoundException(err.First().Name, string.Format(AclMessages.AclService_ValidateStoreUserParentsExist_Exception, errm));
            }
        }

        /// <summary>
        /// Throws on the second occurrence of a user name, where "same" is decided by NameComparer.
        /// For example, if NameComparer ignores case, "Bob" and "bob" would clash.
        /// </summary>
        private static void ValidateStoreUserUnique(IAclServiceStore store)
        {
            var hs = new HashSet<string>(NameComparer);
            foreach (var aclStoreUser in store.Users)
            {
                if (hs.Contains(aclStoreUser.Name))
                {
                    Log.Error($"User store validation error: user with id = '{aclStoreUser.Name}' already exist");
                    throw new AclUserAlreadyExistException(aclStoreUser.Name, string.Format(AclMessages.AclService_ValidateStoreUserUnique, aclStoreUser.Name));
                }
                hs.Add(aclStoreUser.Name);
            }
        }

        /// <summary>
        /// Requires a root group whose ParentGroupId is null. It then walks down from the root and
        /// counts visits per group in a map that starts at 0. Any group still at 0 after the walk
        /// cannot be reached from the root, and all such groups are reported in one
        /// AclGroupConnectivityException.
        /// </summary>
        private static void ValidateGroupConnectivity(IAclServiceStore store)
        {
            if (store.RootUserGroup == null)
            {
                Log.Error($"{nameof(ValidateGroupConnectivity)}: root group is null");
                throw new AclArgumentException(AclMessages.AclService_ValidateGroupConnectivity_RootIsNull, nameof(store.RootUserGroup));
            }
            if (store.RootUserGroup.ParentGroupId != null)
            {
                Log.Error($"{nameof(ValidateGroupConnectivity)}: parent of the root group '{store.RootUserGroup.Name}' is not null ('{store.RootUserGroup.ParentGroupId}')");
                throw new AclArgumentException(
                    string.Format(AclMessages.AclService_ValidateGroupConnectivity_RootParentNotNull,
                        store.RootUserGroup.Name, store.RootUserGroup.ParentGroupId), nameof(store.RootUserGroup));
            }

            var groupMap = store.Groups.ToDictionary(a => a.Name, _ => 0); // check map: group => circular dependency
            ValidateGroupConnectivityRecursive(store, groupMap, store.RootUserGroup.Name, 0);

            var errors = groupMap.Where(a => a.Value == 0).ToArray();
            if (errors.Any())
            {
                Log.Error($"{nameof(ValidateGroupConnectivity)}: there are group with no links to root group ({string.Join(",", errors.Select(a => a.Key))})");
                throw new AclGroupConnectivityException(errors.Select(a => a.Key), string.Format(AclMessages.AclService_ValidateGroupConnectivity_ConnectivityError, string.Join(",", errors.Select(a => a.Key))));
            }
        }

        /// <summary>
        /// Depth-first walk that marks each group as visited. It throws if the group is not in the
        /// map, if the depth passes MaxGroupNestingLevel, or if the group was already visited. A
        /// second visit means the same group was reached by two paths, which is reported as a
        /// circular dependency.
        /// </summary>
        private static void ValidateGroupConnectivityRecursive(IAclServiceStore store, IDictionary<string, int> map, string group, int level = 0)
        {
            if (!map.ContainsKey(group))
            {
                Log.Error($"{nameof(ValidateGroupConnectivity)}: list of all groups doesn't contain group '{group}'");
                throw new AclGroupNotFoundException(group, string.Format(AclMessages.AclService_ValidateGroupConnectivity_RootNotInGroupsList, group));
            }

            // The depth limit is an extra stop besides the visited check. A chain deeper than
            // MaxGroupNestingLevel is rejected even when it has no cycle.
            const int maxLevel = MaxGroupNestingLevel;
            if (level > maxLevel)
            {
                Log.Error($"{nameof(ValidateGroupConnectivityRecursive)}: maximum nesting level of '{maxLevel}' reached for group '{group}'");
                throw new AclCircularDependencyException(string.Format(AclMessages.AclService_ValidateGroupConnectivityRecursive_MaxNestingLevel, maxLevel, group));
            }

            if (map[group] != 0)
            {
                Log.Error($"{nameof(ValidateGroupConnectivityRecursive)}: circular dependency for group '{group}'");
                throw new AclCircularDependencyException(string.Format(AclMessages.AclService_ValidateGroupConnectivityRecursive, group));
            }
            // Marked before descending, so a cycle that leads back to this group hits the non-zero
            // check above instead of recursing forever.
            map[group]++;

            foreach (var item in store.GetSubGroups(group, false).Select(a => a.Name))
            {
                ValidateGroupConnectivityRecursive(store, map, item, level + 1);
            }
        }

        /// <summary>
        /// Every group except the root must name an existing group as its parent. The root is
        /// skipped because its parent is null, which ValidateGroupConnectivity checks. Names are
        /// compared with NameComparer for the lookup, and all offenders are logged while the first
        /// one is named in the exception.
        /// </summary>
        private void ValidateStoreGroupParentsExist(IAclServiceStore store)
        {
            var uniqGids = new HashSet<string>(store.Groups.Select(a => a.Name), NameComparer);
            var err = store.Groups.Where(a => !a.Name.Equals(store.RootUserGroup.Name) && !uniqGids.Contains(a.ParentGroupId)).ToArray();
            if (err.Any())
            {
                var errt = err.Select(a => $"group '{a.Name}' with not exist parent '{a.ParentGroupId}'\n");
                Log.Error("User store validation error: " + string.Concat(errt));

                var errm = string.Concat(err.Select(a => string.Format(AclMessages.AclService_ValidateStore_GroupNotExist, a.Name, a.ParentGroupId)));

                throw new AclGroupNotFoundException(err.First().Name, string.Format(AclMessages.AclService_ValidateStore_GroupNotExistError, errm));
            }
        }

        /// <summary>
        /// Same duplicate check as for users, applied to group names with NameComparer.
        /// </summary>
        private static void ValidateStoreGroupUnique(IAclServiceStore store)
        {
            var hs = new HashSet<string>(NameComparer);
            foreach (var aclStoreUser in store.Groups)
            {
                if (hs.Contains(aclStoreUser.Name))
                {
                    Log.Error($"User store validation error: group with id = '{aclStoreUser.Name}' already exist");
                    throw new AclGroupAlreadyExistException(aclStoreUser.Name, string.Format(AclMessages.AclService_ValidateStore_UniqGroup, aclStoreUser.Name));
                }
                hs.Add(aclStoreUser.Name);
            }
        }
        #endregion
        #region Actions validation

        /// <summary>
        /// An administrative caller must exist in the store and hold the management claim. Every
        /// admin operation runs this first, so an unknown or non-admin caller fails before any
        /// target is looked at.
        /// </summary>
        private void VerifyAdminAccess(string uid)
        {
            VerifyUserExist(uid, uid, "verify access");
            if (!CheckClaim(uid, EditUsersClaim.Id))
            {
                throw new AclAccessForbiddenException(string.Format(AclMessages.AclService_VerifyAdminAccess, uid));
            }
        }
        #endregion
        #region Tree

        /// <summary>
        /// Returns the whole tree seen from the caller, starting at the store's root group. What
        /// the caller may see is decided inside GetGroupAndUsers.
        /// </summary>
        public AclUserGroup GetUsersTree(string subjectUid)
        {
            if (subjectUid == null) throw new ArgumentNullException(nameof(subjectUid));
            _rwLockSlim.EnterReadLock();
            try
            {
                VerifyAdminAccess(subjectUid);
                return GetGroupAndUsers(subjectUid, _store.RootUserGroup);
            }
            finally
            {
                _rwLockSlim.ExitReadLock();
            }
        }

        /// <summary>
        /// Returns one group with its users but no child groups, because recursive is false.
        /// Visibility rules are the same as for the full tree.
        /// </summary>
        public AclUserGroup GetGroup(string subjectUid, string gid)
        {
            if (subjectUid == null) throw new ArgumentNullException(nameof(subjectUid));
            _rwLockSlim.EnterReadLock();
            try
            {
                VerifyAdminAccess(subjectUid);
                return GetGroupAndUsers(subjectUid, _store.GroupGet(gid), false);
            }
            finally
            {
                _rwLockSlim.ExitReadLock();
            }
        }
        #endregion
        #region Users

        /// <summary>
        /// Only the fields that are non-null in the update model are changed, so a null NewPassword
        /// keeps the current hash. Access is checked against the group the target user belongs to
        /// now. Any exception raised during the write, including an AclException, is logged and
        /// wrapped in a new AclException.
        /// </summary>
        public void EditUser(string subjectUid, AclUserUpdate updateModel)
        {
            if (subjectUid == null) throw new ArgumentNullException(nameof(subjectUid));
            if (updateModel == null) throw new ArgumentNullException(nameof(updateModel));

            // The upgradeable read lock lets readers continue while the checks run. Only one
            // thread can hold it at a time, so no other mutation can change the store between
            // these checks and the write below.
            _rwLockSlim.EnterUpgradeableReadLock();
            try
            {
                VerifyAdminAccess(subjectUid);
                updateModel.Validate();
                VerifyUserExist(subjectUid, updateModel.Uid, "edit user");
                VerifyAccessToGroup(subjectUid, _store.GetUserGroup(updateModel.Uid), "edit user");
                _rwLockSlim.EnterWriteLock();
                try
                {
                    var user = _store.UserGet(updateModel.Uid);
                    if (updateModel.NewDisplayName != null)
                    {
                        Log.Info($"User '{subjectUid}' edit user '{updateModel.Uid}' '{nameof(AclStoreUser.DisplayName)}': '{user.DisplayName}' -> '{updateModel.NewDisplayName}'");
                        user.DisplayName = updateModel.NewDisplayName;
                    }
                    if (updateModel.NewPassword != null)
                    {
                        Log.Info($"User '{subjectUid}' edit user '{updateModel.Uid}' '{nameof(AclStoreUser.PasswordHash)}'");
                        user.PasswordHash = PasswordHash.CreateHash(updateModel.NewPassword);
                    }
                    _store.UserSave(user);
                    Log.Info($"User '{subjectUid}' success edit user '{updateModel.Uid}'");
                }
                catch (Exception exception)
                {
                    Log.Error(exception, $"Error has occurred, when edit user '{updateModel.Uid}':{exception.Message}");
                    throw new AclException(exception.Message, exception);
                }
                finally
                {
                    _rwLockSlim.ExitWriteLock();
                }
            }
            finally
            {
                _rwLockSlim.ExitUpgradeableReadLock();
            }
        }

        /// <summary>
        /// Requires admin rights and access to the target's group. Only the id, display name and
        /// parent group are returned, never the password hash or the claims.
        /// </summary>
        public AclUser GetUser(string subjectUid, string uid)
        {
            if (subjectUid == null) throw new ArgumentNullException(nameof(subjectUid));
            if (uid == null) throw new ArgumentNullException(nameof(uid));
            _rwLockSlim.EnterReadLock();
            try
            {
                VerifyAdminAccess(subjectUid);
                VerifyUserExist(subjectUid, uid, "get user");
                VerifyAccessToGroup(subjectUid, _store.GetUserGroup(uid), "get user");
                var user = _store.UserGet(uid);
                return new AclUser
                {
                    DisplayName = user.DisplayName,
                    Id = user.Name,
                    ParentGroupId = user.ParentGroupId,
                };
            }
            finally
            {
                _rwLockSlim.ExitReadLock();
            }
        }

        /// <summary>
        /// Checks run in this order: caller is admin, model is valid, the uid is free, the target
        /// group exists, and the caller may edit that group. The new user starts with a hashed
        /// password, no explicit claims, and the caller and local time recorded as creator and
        /// creation time.
        /// </summary>
        public void CreateUser(string subjectUid, AclUserCreate createModel)
        {
            if (subjectUid == null) throw new ArgumentNullException(nameof(subjectUid));
            if (createModel == null) throw new ArgumentNullException(nameof(createModel));

            _rwLockSlim.EnterUpgradeableReadLock();
            try
            {
                VerifyAdminAccess(subjectUid);

                createModel.Validate();
                VerifyUserNotExist(subjectUid, createModel.Uid, "create user");
                VerifyGroupExist(subjectUid, createModel.Gid, "create user");
                VerifyAccessToGroup(subjectUid, createModel.Gid, "create user");

                _rwLockSlim.EnterWriteLock();
                try
                {
                    var model = new AclStoreUser
                    {
                        DisplayName = createModel.DisplayName,
                        Name = createModel.Uid,
                        ParentGroupId = createModel.Gid,
                        PasswordHash = PasswordHash.CreateHash(createModel.Password),
                        CreatedBy = subjectUid,
                        CreatedAt = DateTime.Now
                    };
                    _store.UserSave(model);
                    Log.Info($"The user '{subjectUid}' has created new user '{createModel.Uid}' in group '{createModel.Gid}'");

                }
                catch (Exception exception)
                {
                    Log.Error(exception, $"Error has occurred, when create user '{createModel.Uid}':{exception.Message}");
                    throw new AclException(exception.Message, exception);
                }
                finally
                {
                    _rwLockSlim.ExitWriteLock();
                }
            }
            finally
            {
                _rwLockSlim.ExitUpgradeableReadLock();
            }
        }

        /// <summary>
        /// Deletes a user from a group the caller may edit. A caller may not delete itself; this is
        /// checked after the access checks, so an unrelated failure is reported before the
        /// self-delete error.
        /// </summary>
        public void DeleteUser(string subjectUid, string uid)
        {
            if (subjectUid == null) throw new ArgumentNullException(nameof(subjectUid));
            if (uid == null) throw new ArgumentNullException(nameof(uid));

            _rwLockSlim.EnterUpgradeableReadLock();
            try
            {
                VerifyAdminAccess(subjectUid);
                VerifyUserExist(subjectUid, uid, "delete user");
                VerifyAccessToGroup(subjectUid, _store.GetUserGroup(uid), "edit user");
                if (NameComparer.Equals(subjectUid, uid))
                {
                    Log.Error($"User '{subjectUid}' try self delete");
                    throw new AclException(AclMessages.AclService_DeleteUser_SelfDeleteError);
                }
                _rwLockSlim.EnterWriteLock();
                try
                {
                    _store.UserDelete(uid);
                    Log.Info($"User '{subjectUid}' delete user '{uid}'");
                }
                catch (Exception exception)
                {
                    Log.Error(exception, $"Error has occurred, when delete user '{uid}':{exception.Message}");
                    throw new AclException(exception.Message, exception);
                }
                finally
                {
                    _rwLockSlim.ExitWriteLock();
                }
            }
            finally
            {
                _rwLockSlim.ExitUpgradeableReadLock();
            }
        }

        /// <summary>
        /// Lists only the claim groups in which the caller itself holds at least one claim. Each
        /// listed group shows all of its claims, with Enabled telling whether the target user holds
        /// that claim. Example: a group with claims X and Y, a caller holding X and a target
        /// holding Y gives that group with X disabled and Y enabled. A group where the caller holds
        /// nothing is left out.
        /// </summary>
        public AclClaimsGroup[] GetUserClaims(string subjectUid, string uid)
        {
            if (subjectUid == null) throw new ArgumentNullException(nameof(subjectUid));
            if (uid == null) throw new ArgumentNullException(nameof(uid));

            _rwLockSlim.EnterReadLock();
            try
            {
                VerifyAdminAccess(subjectUid);
                VerifyUserExist(subjectUid, uid, "get user claims");
                VerifyAccessToGroup(subjectUid, _store.GetUserGroup(uid), "get user claims");
                try
                {
                    var myPer = _store.UserGet(subjectUid).Claims;
                    return _claimsGroups
                        .Where(a => a.Claims.Any(__ => myPer.Contains(__.Id)))
                        .Select(gr => new AclClaimsGroup
                        {
                            DisplayName = gr.DisplayName,
                            Id = gr.Id,
                            Desc = gr.Desc,
                            Items = gr.Claims.Select(item => new AclClaim
                            {
                                Id = item.Id,
                                Desc = item.Desc,
                                DisplayName = item.DisplayName,
                                Enabled = CheckClaim(uid, item.Id)
                            })
                        }).ToArray();
                }
                catch (AclException)
                {
                    throw;
                }
                catch (Exception exception)
                {
                    Log.Error(exception, $"Error has occurred, when get user permissions for '{uid}' :{exception.Message}");
                    throw new AclException(exception.Message, exception);
                }
            }
            finally
            {
                _rwLockSlim.ExitReadLock();
            }
        }

        /// <summary>
        /// Grants a claim only if it is registered in one of the claim groups and the caller holds
        /// it too, so an admin can hand out only claims it already has. Callers cannot change their
        /// own claims. The updated user is saved through UserSave.
        /// </summary>
        public void AddUserClaim(string subjectUid, string uid, string claimId)
        {
            if (subjectUid == null) throw new ArgumentNullException(nameof(subjectUid));
            if (uid == null) throw new ArgumentNullException(nameof(uid));
            if (claimId == null) throw new ArgumentNullException(nameof(claimId));

            _rwLockSlim.EnterUpgradeableReadLock();
            try
            {
                VerifyAdminAccess(subjectUid);
                VerifyUserExist(subjectUid, uid, "add claim");
                VerifyAccessToGroup(subjectUid, _store.GetUserGroup(uid), "add claim");
                VerifyClaimExist(subjectUid, claimId, "add claim");
                VerifyAccessToClaim(subjectUid, claimId, "add claim");
                if (NameComparer.Equals(subjectUid, uid))
                {
                    Log.Error($"User '{subjectUid}' tring to add claim '{claimId}' to oneself");
                    throw new AclException(AclMessages.AclService_AddUserClaim_SelfEditClaimError);
                }
                _rwLockSlim.EnterWriteLock();
                try
                {
                    var user = _store.UserGet(uid);
                    user.Claims.Add(claimId);
                    _store.UserSave(user);
                    Log.Info($"User '{subjectUid}' add claim '{claimId}' to user '{uid}'");
                }
                catch (Exception exception)
                {
                    Log.Error(exception, $"Error has occurred, when add claim '{claimId}' to user '{uid}':{exception.Message}");
                    throw new AclException(exception.Message, exception);
                }
                finally
                {
                    _rwLockSlim.ExitWriteLock();
                }
            }
            finally
            {
                _rwLockSlim.ExitUpgradeableReadLock();
            }
        }

        /// <summary>
        /// Same preconditions as AddUserClaim, including the ban on changing one's own claims. The
        /// claim is removed from the target's list and the user is saved.
        /// </summary>
        public void RemoveUserClaim(string subjectUid, string uid, string claimId)
        {
            if (subjectUid == null) throw new ArgumentNullException(nameof(subjectUid));
            if (uid == null) throw new ArgumentNullException(nameof(uid));
            if (claimId == null) throw new ArgumentNullException(nameof(claimId));

            _rwLockSlim.EnterUpgradeableReadLock();
            try
            {
                VerifyAdminAccess(subjectUid);
                VerifyUserExist(subjectUid, uid, "remove claim");
                VerifyAccessToGroup(subjectUid, _store.GetUserGroup(uid), "remove claim");
                VerifyClaimExist(subjectUid, claimId, "remove claim");
                VerifyAccessToClaim(subjectUid, claimId, "remove claim");
                if (NameComparer.Equals(subjectUid, uid))
                {
                    Log.Error($"User '{subjectUid}' tring to add claim '{claimId}' to oneself");
                    throw new AclException(AclMessages.AclService_AddUserClaim_SelfEditClaimError);
                }
                _rwLockSlim.EnterWriteLock();
                try
                {
                    var user = _store.UserGet(uid);
                    user.Claims.Remove(claimId);
                    _store.UserSave(user);
                    Log.Info($"User '{subjectUid}' remove claim '{claimId}' to user '{uid}'");
                }
                catch (Exception exception)
                {
                    Log.Error(exception, $"Error has occurred, when remove claim '{claimId}' from user '{uid}':{exception.Message}");
                    throw new AclException(exception.Message, exception);
                }
                finally
                {
                    _rwLockSlim.ExitWriteLock();
                }
            }
            finally
            {
                _rwLockSlim.ExitUpgradeableReadLock();
            }
        }

        /// <summary>
        /// Needs no admin claim; the user only has to exist in the store. Any user can read its own
        /// basic record this way.
        /// </summary>
        public AclUser GetSelf(string uid)
        {
            _rwLockSlim.EnterReadLock();
            try
            {
                VerifyUserExist(uid, uid, "get user");
                var user = _store.UserGet(uid);
                return new AclUser
                {
                    ParentGroupId = user.ParentGroupId,
                    DisplayName = user.DisplayName,
                    Id = user.Name,
                };
            }
            finally
            {
                _rwLockSlim.ExitReadLock();
            }
        }

        /// <summary>
        /// Returns false for an unknown user instead of throwing. The &amp;&amp; short-circuits, so
        /// UserGet is called only after UserExist has succeeded.
        /// </summary>
        public bool ValidatePassword(string uid, string password)
        {
            if (uid == null) throw new ArgumentNullException(nameof(uid));
            if (password == null) throw new ArgumentNullException(nameof(password));

            _rwLockSlim.EnterReadLock();
            try
            {
                return _store.UserExist(uid) && PasswordHash.ValidatePassword(password, _store.UserGet(uid).PasswordHash);
            }
            finally
            {
                _rwLockSlim.ExitReadLock();
            }
        }
        #endregion

        #region Internal

        /// <summary>
        /// The live list of claim groups, including the administration group added by the
        /// constructor.
        /// </summary>
        public IEnumerable<IClaimsGroup> Claims => _claimsGroups;

        /// <summary>
        /// Outside code calls OnNext on this observer to report user activity. That activity feeds
        /// IsOnline, GetLastAction and the save in Dispose.
        /// </summary>
        public IObserver<UserAction> ActionListener => _userActionsSubject;

        #endregion

        /// <summary>
        /// Needs only that the user exists. Returns an array copy of the stored claim ids, so
        /// changing the result does not touch the store's collection.
        /// </summary>
        public string[] GetSelfClaims(string subjectUid)
        {
            if (subjectUid == null) throw new ArgumentNullException(nameof(subjectUid));
            _rwLockSlim.EnterReadLock();
            try
            {
                VerifyUserExist(subjectUid, subjectUid, "get calaims");
                return _store.UserGet(subjectUid).Claims.ToArray();
            }
            finally
            {
                _rwLockSlim.ExitReadLock();
            }
        }
        #region Helpers

        /// <summary>
        /// Plain membership test on the user's stored claim list. The user must exist, which
        /// callers check before calling this.
        /// </summary>
        private bool CheckClaim(string uid, string claimId)
        {
            return _store.UserGet(uid).Claims.Contains(claimId);
        }

        /// <summary>
        /// Можно ли пользователю с uid редактировать группу gid
        /// </summary>
        /// <param name="uid"> пользователь</param>
        /// <param name="gid">группа</param>
        /// <returns></returns>
        private bool CheckUserCanEditGroup(string uid, string gid)
        {
            // A user may edit its own group and every group GetSubGroups returns for it with the
            // recursive flag set. Its own group is compared with NameComparer.
            var group = _store.GetUserGroup(uid);
            if (NameComparer.Equals(gid, group)) return true;
            return _store.GetSubGroups(group, true)
                .Select(a => a.Name)
                .Contains(gid, NameComparer);
        }

        /// <summary>
        /// Builds the caller-specific view of a group. Child groups are kept only if the viewer may
        /// edit them or if they are ancestors of the viewer's group. That keeps the path from the
        /// top down to the viewer's group plus everything under it, and hides sibling branches.
        /// Users are filled in only for groups the viewer may edit and are left unset otherwise.
        /// With recursive false, Groups is null.
        /// </summary>
        private AclUserGroup GetGroupAndUsers(string pointOfViewUid, AclStoreGroup group, bool recursive = true)
        {
            if (pointOfViewUid == null) throw new ArgumentNullException(nameof(pointOfViewUid));
            if (group == null) throw new ArgumentNullException(nameof(group));
            
            _rwLockSlim.EnterReadLock();
            try
            {
                var viewersGroup = _store.GetUserGroup(pointOfViewUid);

                var parents = new HashSet<string>(_store.GetAllParentGroups(viewersGroup).Select(a => a.Name), NameComparer);
                // The editable set is the viewer's own group plus all of its subgroups. This
                // matches what CheckUserCanEditGroup allows.
                var canEdit = new HashSet<string>(_store.GetSubGroups(viewersGroup, true).Select(a => a.Name), NameComparer) { viewersGroup };

                var result = new AclUserGroup
                {
                    ParentGroupId = group.ParentGroupId,
                    Id = group.Name,
                    CreatedAt = group.CreatedAt,
                    CreatedBy = group.CreatedBy,
                    DisplayName = group.DisplayName,
                    Groups = recursive
                        ? _store.GetSubGroups(group.Name, false)
                            .Where(a => canEdit.Contains(a.Name) || parents.Contains(a.Name))
                            .Select(a => GetGroupAndUsers(pointOfViewUid, a))
                        : null,
                    CanEdit = canEdit.Contains(group.Name)
                };
                if (result.CanEdit)
                    result.Users = _store.GetUsersFromGroup(group.Name, false)
                        .Select(a => new AclUser
                        {
                            Id = a.Name,
                            ParentGroupId = group.Name,
                            DisplayName = a.DisplayName,
                            CreatedAt = a.CreatedAt,
                            CreatedBy = a.CreatedBy,
                            IsOnline = IsOnline(a),
                            LastAction = GetLastAction(a)
                        });
                return result;
            }
            finally
            {
                _rwLockSlim.ExitReadLock();
            }
        }
        #endregion

        #region Group actions
        /// <summary>
        /// Only DisplayName can be changed, and only when NewDisplayName is non-null. The group is
        /// saved even when nothing changed. AclExceptions pass through unchanged, and other
        /// exceptions are wrapped.
        /// </summary>
        public void EditGroup(string subjectUid, AclGroupUpdate aclGroupUpdate)
        {
            if (subjectUid == null) throw new ArgumentNullException(nameof(subjectUid));
            if (aclGroupUpdate == null) throw new ArgumentNullException(nameof(aclGroupUpdate));

            _rwLockSlim.EnterUpgradeableReadLock();
            try
            {
                VerifyAdminAccess(subjectUid);
                aclGroupUpdate.Validate();
                VerifyGroupExist(subjectUid, aclGroupUpdate.Gid, "edit group");
                VerifyAccessToGroup(subjectUid, aclGroupUpdate.Gid, "edit group");
                _rwLockSlim.EnterWriteLock();
                try
                {
                    var group = _store.GroupGet(aclGroupUpdate.Gid);
                    if (aclGroupUpdate.NewDisplayName != null)
                    {
                        Log.Info($"User '{subjectUid}' edit group '{aclGroupUpdate.Gid}' '{nameof(group.DisplayName)}': '{group.DisplayName}' -> '{aclGroupUpdate.NewDisplayName}'");
                        group.DisplayName = aclGroupUpdate.NewDisplayName;
                    }
                    _store.GroupSave(group);
                    Log.Info($"User '{subjectUid}' edit group '{aclGroupUpdate.Gid}' successful");
                }
                catch (AclException)
                {
                    throw;
                }
                catch (Exception exception)
                {
                    Log.Error(exception, $"Error has occurred, when edit group '{aclGroupUpdate.Gid}':{exception.Message}");
                    throw new AclException(exception.Message, exception);
                }
                finally
                {
                    _rwLockSlim.ExitWriteLock();
                }
            }
            finally
            {
                _rwLockSlim.ExitUpgradeableReadLock();
            }
        }

        /// <summary>
        /// The root group can never be deleted, and that is checked before existence or access.
        /// What happens to the group's subgroups and users is left to the store's GroupDelete.
        /// </summary>
        public void DeleteGroup(string subjectUid, string gid)
        {
            if (subjectUid == null) throw new ArgumentNullException(nameof(subjectUid));
            if (gid == null) throw new ArgumentNullException(nameof(gid));

            _rwLockSlim.EnterUpgradeableReadLock();
            try
            {
                VerifyAdminAccess(subjectUid);
                VerifyNotRootGroup(subjectUid, gid, "delete group");
                VerifyGroupExist(subjectUid, gid, "delete group");
                VerifyAccessToGroup(subjectUid, gid, "delete group");
                _rwLockSlim.EnterWriteLock();
                try
                {
                    Log.Info($"User '{subjectUid}' delete group '{gid}'");
                    _store.GroupDelete(gid);
                }
                catch (AclException)
                {
                    throw;
                }
                catch (Exception exception)
                {
                    Log.Error(exception, $"Error has occurred, when delete group '{gid}' :{exception.Message}");
                    throw new AclException(exception.Message, exception);
                }
                finally
                {
                    _rwLockSlim.ExitWriteLock();
                }
            }
            finally
            {
                _rwLockSlim.ExitUpgradeableReadLock();
            }
        }

        /// <summary>
        /// The new id may not be the root's name or any existing group's name. The parent must
        /// exist and be editable by the caller, so groups can only be created inside the caller's
        /// own part of the tree.
        /// </summary>
        public void CreateGroup(string subjectUid, AclGroupCreate model)
        {
            if (subjectUid == null) throw new ArgumentNullException(nameof(subjectUid));
            if (model == null) throw new ArgumentNullException(nameof(model));

            _rwLockSlim.EnterUpgradeableReadLock();
            try
            {
                VerifyAdminAccess(subjectUid);
                model.Validate();
                VerifyNotRootGroup(subjectUid, model.Gid, "create group");
                CheckGroupNotExist(subjectUid, model.Gid, "create group");
                VerifyGroupExist(subjectUid, model.ParentGroupId, "create group");
                VerifyAccessToGroup(subjectUid, model.ParentGroupId, "create group");
                _rwLockSlim.EnterWriteLock();
                try
                {
                    Log.Info($"User '{subjectUid}' create group '{model.Gid}' in group '{model.ParentGroupId}'");
                    _store.GroupSave(new AclStoreGroup
                    {
                        DisplayName = model.DisplayName,
                        Name = model.Gid,
                        ParentGroupId = model.ParentGroupId,
                    });
                }
                catch (AclException)
                {
                    throw;
                }
                catch (Exception exception)
                {
                    Log.Error(exception, $"Error has occurred, when user '{subjectUid}' create group '{model.Gid}' :{exception.Message}");
                    throw new AclException(exception.Message, exception);
                }
                finally
                {
                    _rwLockSlim.ExitWriteLock();
                }
            }
            finally
            {
                _rwLockSlim.ExitUpgradeableReadLock();
            }
        }

        /// <summary>
        /// Reparents a group. The caller needs access to both the group and its destination, and
        /// the root cannot be moved.
        /// </summary>
        public void MoveGroup(string subjectUid, string gid, string gidTo)
        {
            if (subjectUid == null) throw new ArgumentNullException(nameof(subjectUid));
            if (gid == null) throw new ArgumentNullException(nameof(gid));
            if (gidTo == null) throw new ArgumentNullException(nameof(gidTo));
            _rwLockSlim.EnterUpgradeableReadLock();
            try
            {
                VerifyAdminAccess(subjectUid);
                VerifyNotRootGroup(subjectUid, gid, "move group");
                VerifyGroupExist(subjectUid, gid, "move group");
                VerifyGroupExist(subjectUid, gidTo, "move group");
                VerifyAccessToGroup(subjectUid, gid, "move user");
                VerifyAccessToGroup(subjectUid, gidTo, "move user");

                // The walk starts at gidTo itself and climbs to the top, so moving a group into
                // itself or under one of its own descendants is rejected. Example: with root, then
                // A, then B below A, moving A under B walks B, A, root, finds A and throws.
                if (GetAllParentsGroup(gidTo).Select(a => a.Name).Contains(gid, NameComparer))
                {
                    throw new AclCircularDependencyException(AclMessages.AclService_MoveGroup.TryFormatWith(gid, gidTo));
                }

                _rwLockSlim.EnterWriteLock();
                try
                {
                    Log.Info($"User '{subjectUid}' move group '{gid}'=>'{gidTo}'");
                    var model = _store.GroupGet(gid);
                    model.ParentGroupId = gidTo;
                    _store.GroupSave(model);
                }
                catch (AclException)
                {
                    throw;
                }
                catch (Exception exception)
                {
                    Log.Error(exception, $"Error has occurred, when move group '{gid}' :{exception.Message}");
                    throw new AclException(exception.Message, exception);
                }
                finally
                {
                    _rwLockSlim.ExitWriteLock();
                }
            }
            finally
            {
                _rwLockSlim.ExitUpgradeableReadLock();
            }
        }

        /// <summary>
        /// Reparents a user. The caller needs access to both the user's current group and the
        /// destination group.
        /// </summary>
        public void MoveUser(string subjectUid, string uid, string gid)
        {
            if (subjectUid == null) throw new ArgumentNullException(nameof(subjectUid));
            if (uid == null) throw new ArgumentNullException(nameof(uid));
            if (gid == null) throw new ArgumentNullException(nameof(gid));
            
            _rwLockSlim.EnterUpgradeableReadLock();
            try
            {
                VerifyAdminAccess(subjectUid);
                VerifyUserExist(subjectUid, uid, "move user");
                VerifyGroupExist(subjectUid, gid, "move user");
                var gidFrom = _store.GetUserGroup(uid);
                VerifyAccessToGroup(subjectUid, gidFrom, "move user");
                VerifyAccessToGroup(subjectUid, gid, "move user");

                _rwLockSlim.EnterWriteLock();
                try
                {
                    var user = _store.UserGet(uid);
                    var toGroup = _store.GroupGet(gid);
                    // Takes the name from the stored group rather than the passed gid, so the user
                    // stores the group's own spelling of the name.
                    user.ParentGroupId = toGroup.Name;
                    _store.UserSave(user);
                    Log.Info($"User '{subjectUid}' move user '{uid}' from '{gidFrom}'=>'{gid}'");

                }
                catch (AclException)
                {
                    throw;
                }
                catch (Exception exception)
                {
                    Log.Error(exception, $"Error has occurred, when move user from '{gidFrom}'=>'{gid}' :{exception.Message}");
                    throw new AclException(exception.Message, exception);
                }
                finally
                {
                    _rwLockSlim.ExitWriteLock();
                }
            }
            finally
            {
                _rwLockSlim.ExitUpgradeableReadLock();
            }
            
        }

        /// <summary>
        /// Used both to protect the existing root from deletion or moving and to stop CreateGroup
        /// from reusing the root's name.
        /// </summary>
        private void VerifyNotRootGroup(string pointOfViewUid, string gid, string action)
        {
            if (_store.IsRootGroup(gid))
            {
                Log.Error($"Error has occured, when user '{pointOfViewUid}' tried to {action} '{gid}': This is the root user group. Can't edit it.");
                throw new AclAccessForbiddenException(AclMessages.AclService_VerifyNotRootGroup);
            }
        }

        private void CheckGroupNotExist(string pointOfViewUid, string gid, string action)
        {
            if (_store.GroupExist(gid))
            {
                Log.Error($"Error has occured, when user '{pointOfViewUid}' tried to {action} '{gid}': Group already exist found");
                throw new AclGroupAlreadyExistException(gid, AclMessages.AclService_CheckGroupNotExist.TryFormatWith(gid));
            }
        }

        /// <summary>
        /// Throws AclAccessForbiddenException unless CheckUserCanEditGroup allows the caller to act
        /// on gid.
        /// </summary>
        private void VerifyAccessToGroup(string uid, string gid, string logAction)
        {
            if (!CheckUserCanEditGroup(uid, gid))
            {
                Log.Error($"Error has occured, when user '{uid}' tried to {logAction} '{gid}': access denied.");
                throw new AclAccessForbiddenException(AclMessages.AclService_VerifyAccessToGroup.TryFormatWith(gid));
            }
        }

        private void VerifyUserExist(string subjectUid, string uid, string action)
        {
            if (!_store.UserExist(uid))
            {
                Log.Error($"Error has occured, when user '{subjectUid}' tried to {action} '{uid}': User not found");
                throw new AclUserNotFoundException(uid, AclMessages.AclService_VerifyUserExist.TryFormatWith(uid));
            }
        }

        private void VerifyUserNotExist(string subjectUid, string uid, string logAction)
        {
            if (_store.UserExist(uid))
            {
                Log.Error($"Error has occured, when user '{subjectUid}' tried to {logAction} '{uid}': User already exist found");
                throw new AclUserAlreadyExistException(uid, AclMessages.AclService_VerifyUserNotExist.TryFormatWith(uid));
            }
        }

        private void VerifyGroupExist(string subjectUid, string gid, string action)
        {
            if (!_store.GroupExist(gid))
            {
                Log.Error($"Error has occured, when user '{subjectUid}' tried to {action} '{gid}': Group not found");
                throw new AclGroupNotFoundException(gid, AclMessages.AclService_VerifyGroupExist.TryFormatWith(gid));
            }
        }

        /// <summary>
        /// A claim id counts as existing only if it belongs to one of the registered claim groups,
        /// compared with NameComparer. Claims held in the store but registered in no group are
        /// rejected.
        /// </summary>
        private void VerifyClaimExist(string subjectUid, string claimId, string action)
        {
            if (!_claimsGroups.SelectMany(a => a.Claims).Select(a => a.Id).Contains(claimId, NameComparer))
            {
                Log.Error($"Error has occured, when user '{subjectUid}' tried to {action} '{claimId}': Claim not found");
                throw new AclClaimNotFoundException(claimId, AclMessages.AclService_VerifyClaimExist.TryFormatWith(claimId));
            }
        }

        /// <summary>
        /// The caller must itself hold the claim, checked with the stored list's own Contains
        /// rather than NameComparer.
        /// </summary>
        private void VerifyAccessToClaim(string subjectUid, string claimId, string action)
        {
            if (!_store.UserGet(subjectUid).Claims.Contains(claimId))
            {
                Log.Error($"Error has occured, when user '{subjectUid}' tried to {action} '{claimId}': Access forbidden");
                throw new AclAccessForbiddenException(AclMessages.AclService_VerifyAccessToClaim.TryFormatWith(subjectUid, claimId));
            }
        }

        /// <summary>
        /// Lazy walk upward that yields gid's group first, then each parent in turn. It ends when a
        /// ParentGroupId is null or names a group that GroupGet does not return.
        /// </summary>
        private IEnumerable<AclStoreGroup> GetAllParentsGroup(string gid)
        {
            while (true)
            {
                if (gid == null) yield break;
                var group = _store.GroupGet(gid);
                if (group == null) yield break;
                yield return group;
                gid = group.ParentGroupId;
            }
        }
        #endregion

        #region Disposing & save

        /// <summary>
        /// Persists the in-memory last actions before disposing the subject and its subscription,
        /// so activity recorded during this run is written to the store.
        /// </summary>
        public void Dispose()
        {
            Log.Trace("Dispose AclService");
            SaveActionsToStore();
            _userActionsSubject.Dispose();
            _userActionSubscribe?.Dispose();
        }

        /// <summary>
        /// Copies the in-memory action into LastAction only for store users that have one, and
        /// saves them in a single UserSaveRange call. Users with no recorded action are left as
        /// they are and are not re-saved.
        /// </summary>
        private void SaveActionsToStore()
        {
            Log.Trace("Save users actions to the storage");
            var savedUsers = new List<AclStoreUser>();

            foreach (var storeUserAction in _store.Users)
            {
                if (!_lastUserActions.TryGetValue(storeUserAction.Name, out var action)) continue;
                storeUserAction.LastAction = new AclLastAction { Address = action.UserAddress, DateTime = action.DateTime };
                savedUsers.Add(storeUserAction);
            }

            _store.UserSaveRange(savedUsers);
        }
        #endregion
    }
}
