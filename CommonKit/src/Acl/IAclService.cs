/*
 * Declares an access-control service built around a tree of user groups, per-user claims organised
 * into claim groups, and password checks. Every management call takes a subjectUid ahead of the
 * uid or gid it reads or changes. GetSelf and ValidatePassword take only the user's own uid.
 */
using System;
using System.Collections.Generic;
using CommonKit.Acl.Store;

namespace CommonKit.Acl
{
    public interface IClaim
    {
        string Id { get; }
        string DisplayName { get; }
        string Desc { get; }
    }

    public interface IClaimsGroup
    {
        string Id { get; }
        string DisplayName { get; }
        string Desc { get; }
        IEnumerable<IClaim> Claims { get; }
    }

    public interface IAclService
    {
        AclUserGroup GetUsersTree(string subjectUid);
        AclUserGroup GetGroup(string subjectUid, string gid);

        void EditUser(string subjectUid, AclUserUpdate updateModel);
        AclUser GetUser(string subjectUid, string uid);
        void CreateUser(string subjectUid, AclUserCreate createModel);
        void DeleteUser(string subjectUid, string uid);
        void MoveUser(string subjectUid, string uid, string gid);

        /// <summary>
        /// A user's claims come back sorted into claim groups, while GetSelfClaims returns plain
        /// string ids.
        /// </summary>
        AclClaimsGroup[] GetUserClaims(string subjectUid, string uid);
        void AddUserClaim(string subjectUid, string uid, string claimId);
        void RemoveUserClaim(string subjectUid, string uid, string claimId);

        AclUser GetSelf(string uid);
        string[] GetSelfClaims(string subjectUid);
        bool ValidatePassword(string uid, string password);

        IEnumerable<IClaimsGroup> Claims { get; }
        /// <summary>
        /// Being an IObserver, this receives UserAction values pushed into the service.
        /// </summary>
        IObserver<UserAction> ActionListener { get; }

        void EditGroup(string subjectUid, AclGroupUpdate aclGroupUpdate);
        void DeleteGroup(string subjectUid, string gid);
        void CreateGroup(string subjectUid, AclGroupCreate model);
        void MoveGroup(string subjectUid, string gid, string gidTo);
    }
}
