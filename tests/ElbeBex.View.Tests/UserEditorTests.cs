/*
 * Tests the user editor and the user manager section against a stub IAuthService that lists the
 * permissions Config and Control and accepts every check. The first test points the static
 * Caliburn.Micro IoC.GetInstance at the stub, so the editor finds the service when built from a
 * user holding a permission the service no longer lists. Saving keeps only permissions the service
 * still lists, even ones after the dropped name.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using Caliburn.Micro;
using ElbeBex.Core;
using ElbeBex.View;
using Xunit;

namespace ElbeBex.View.Tests
{
    /// <summary>
    /// The user editor (UserManagerViewModel's EditUserViewModel): rows for the service's
    /// permissions, checked from the user's, and written back on save.
    /// </summary>
    public class UserEditorTests
    {
        [Fact]
        public void A_permission_the_service_no_longer_lists_keeps_the_users_later_permissions()
        {
            // Replaces the static locator for the whole process; every type and key request gets a
            // new stub.
            IoC.GetInstance = (type, key) => new Auth();
            var user = new UserInfo(new UserData { UserName = "op", Permissions = { "Retired", "Control" } });

            var saved = new EditUserViewModel(user).GetUserInfo();

            // "Retired" is dropped while "Control", listed after it, survives.
            Assert.Equal(new[] { "Control" }, saved.Permissions);
        }

        [Fact]
        public void The_user_manager_section_is_available_to_a_user_who_may_open_the_settings()
        {
            // The stub's Accept grants every permission, so the section is expected to be
            // available. The second argument is left null.
            var section = new UserManagerViewModel(new Auth(), null);

            Assert.True(section.IsAvalable);
        }

        class Auth : IAuthService
        {
            public UserInfo CurrentUser => null;
            public IObservable<UserInfo> OnUserChanged => Observable.Never<UserInfo>();
            public IObservable<UserChangedEvent> OnUserChangedEx => Observable.Never<UserChangedEvent>();
            public UserInfo[] GetAllUsers() => new UserInfo[0];
            /// <summary>
            /// Only these two permission names are listed, so any other name in a user is unknown
            /// to the editor.
            /// </summary>
            public UserPermission[] GetPermissions() => new[] { "Config", "Control" }.Select(a => new UserPermission { Name = a }).ToArray();
            public void Login(string userName, string password) { }
            public void ForceLogin(string userName) { }
            public void Logout() { }
            public UserInfo CreateNewUser() => null;
            public bool Accept(string permissionName) => true;
            public void UpdateUser(UserInfo userInfo) { }
            public void RemoveUser(string userName) { }
            public void AddUser(UserInfo info, string password) { }
            public void ChangeUserPassword(string userName, string password) { }
            public void Dispose() { }
        }
    }
}
