/*
 * Declares an account manager that tracks the current user, publishes account changes as an
 * observable stream, registers access permissions and grants them per login, and maintains
 * accounts and passwords. A static class holds reserved login names.
 */
using System;
using ElbeBex.Core.Common;

namespace ElbeBex.Core
{
    public interface IUserManager : IDisposable
    {
        UserAccount CurrentUser { get; }
        IObservable<Changes<UserAccount>> OnAccountChanged { get; }

        void ChangeUser(string login, string password);
        /// <summary>
        /// Takes only a login, unlike ChangeUser, which also takes a password.
        /// </summary>
        void ForceChangeUser(string login);

        AccessPermission[] GetAllPermissions();
        void RegisterPermission(AccessPermission permission);

        bool CheckCurrentUserAccess(string permissionId);
        bool CheckUserAccess(string login, string permissionId);
        AccessPermission[] GetAccountPermissions(string login);
        void AddAccountPermission(string login, string permissionId);
        void RemoveAccountPermission(string login, string permissionId);

        UserAccount[] GetAllUserAccounts();
        void ChangeUserAccountInfo(UserAccount newAccountInfo); 
        void AddUserAccount(UserAccount account, string password);
        /// <summary>
        /// Takes both the old and the new password.
        /// </summary>
        void ChangeUserPassword(string login, string oldPassword, string newPassword);
        void RemoveUserAccount(string login);
    }

    /// <summary>
    /// Reserved login names, kept as compile-time constants.
    /// </summary>
    public static class SpecialUsers
    {
        public const string RootLogin = "root";
        public const string GuestLogin = "guest";
        public const string AdminLogin = "admin";
    }
}
