/*
 * Tests the user store behind AuthService from end to end. A first service over a folder that does
 * not exist yet starts as the guest, is forced to root and adds a user. Disposing it saves the
 * store, and a second service over the same folder reads the store back and checks login,
 * duplicate and permission rules. The second test builds the same services through a MEF container
 * with app-info and settings-storage exports, writes plain and secure settings per user, and
 * checks that a fresh container reads the same values back. Both tests depend on the first service
 * or container being disposed before the second opens the shared folder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Security.Authentication;
using ElbeBex.Core;
using Xunit;
using Tests.Shared;

namespace CommonKit.Tests
{
    public class AuthServiceTests
    {
        /// <summary>
        /// Permission catalogue given to every service these tests open. By the asserts, root
        /// passes Accept for both names and the guest for neither.
        /// </summary>
        private static readonly UserPermission[] Permissions =
        {
            new UserPermission { Name = "caps-view" },
            new UserPermission { Name = "cfg-edit" },
        };

        /// <summary>
        /// Each call builds a new service whose repository stores under the given folder, so it
        /// reads back whatever a disposed service saved there.
        /// </summary>
        private static AuthService Open(string folder) => new AuthService(new AuthRepository(new TestAppInfo(folder)), Permissions);

        [Fact]
        public void LogsInFromTheUserStore_RefusesAWrongPassword_AndGrantsPermissions()
        {
            using var temp = new TempFolder();
            // The store's folder does not exist yet, as on a new machine: saving makes it.
            var folder = Path.Combine(temp.Path, "Tormeno");
            using (var auth = Open(folder))
            {
                Assert.Equal(AuthService.GuestUserName, auth.CurrentUser.UserName);
                Assert.False(auth.Accept("caps-view"));
                auth.ForceLogin(AuthService.RootUserName);
                // The forced root login skips the password and, by this assert, grants every
                // permission in the catalogue.
                Assert.True(auth.Accept("caps-view") && auth.Accept("cfg-edit"));
                // CreateNewUser gives an unsaved user, which enters the store only through AddUser
                // with a password.
                var bob = auth.CreateNewUser();
                bob.UserName = "Bob";
                bob.DisplayName = "Bob";
                bob.Permissions.Add("caps-view");
                auth.AddUser(bob, "Secret1");
            }

            // Dispose saved the store; a new service reads it back.
            using (var auth = Open(folder))
            {
                // User-name lookup ignores case, so "bob" finds "Bob", but the password does not:
                // "secret1" fails against "Secret1".
                Assert.Throws<AuthenticationException>(() => auth.Login("bob", "secret1"));
                // An unknown name gives an ArgumentException with a fixed message, not an
                // AuthenticationException.
                var unknown = Assert.Throws<ArgumentException>(() => auth.Login("nobody", "Secret1"));
                Assert.Equal("User 'nobody' can't login", unknown.Message);
                // The duplicate check also ignores case, so "BOB" collides with the stored "Bob".
                var twin = Assert.Throws<ArgumentException>(() => auth.AddUser(new UserInfo(new UserData { UserName = "BOB", DisplayName = "Bob" }), "Secret2"));
                Assert.Equal("User 'BOB' already exists.", twin.Message);

                auth.Login("bob", "Secret1");
                // The current user name is the login argument as typed, "bob", not the stored
                // "Bob".
                Assert.Equal("bob", auth.CurrentUser.UserName);
                Assert.True(auth.Accept("caps-view"));
                Assert.False(auth.Accept("cfg-edit"));
                // While bob is logged in, an update that would grant bob cfg-edit is refused.
                Assert.Throws<AuthenticationException>(() => auth.UpdateUser(new UserInfo(new UserData { UserName = "bob", DisplayName = "Bob", Permissions = new List<string> { "cfg-edit" } })));
            }
        }

        /// <summary>
        /// Composes the auth service, its repository and both settings providers from a type
        /// catalog. The batch supplies the two exports they import: app info rooted at the folder,
        /// and a settings storage in its "settings" subfolder.
        /// </summary>
        private static CompositionContainer Compose(string folder)
        {
            var container = new CompositionContainer(new TypeCatalog(typeof(AuthService), typeof(AuthRepository), typeof(SettingsProvider), typeof(UserSettingProvider)));
            var batch = new CompositionBatch();
            batch.AddExportedValue<IAppInfo>(new TestAppInfo(folder));
            batch.AddExportedValue<ISettingsStorage>(new CustomFolderSettingsStorage(Path.Combine(folder, "settings")));
            container.Compose(batch);
            return container;
        }

        public class PanelSettings
        {
            public string Layout { get; set; }
        }

        [Fact]
        public void PerUserAndSecureSettingsSurviveANewProvider()
        {
            using var folder = new TempFolder();
            using (var container = Compose(folder.Path))
            {
                var settings = container.GetExportedValue<IUserSettingsProvider>();
                // Nothing is stored yet for the guest, so the read gives null rather than a
                // default instance.
                Assert.Null(settings.GetCurentUserSetting<PanelSettings>());
                settings.SetCurentUserSetting(new PanelSettings { Layout = "guest-plain" });
                // secure: true uses a separate slot, so one user holds a plain and a secure value
                // of the same type.
                settings.SetCurentUserSetting(new PanelSettings { Layout = "guest-secret" }, secure: true);
                container.GetExportedValue<IAuthService>().ForceLogin(AuthService.RootUserName);
                // After ForceLogin, settings are keyed by root, so this write leaves the guest's
                // plain value in place.
                settings.SetCurentUserSetting(new PanelSettings { Layout = "root-plain" });
            }

            // The secure value gets its own file, named from the user and the setting type, and
            // its text must not hold the value in clear.
            var secureFile = Path.Combine(folder.Path, "settings", "guest.PanelSettings.sec.settigns");
            Assert.DoesNotContain("guest-secret", File.ReadAllText(secureFile));

            using (var container = Compose(folder.Path))
            {
                var settings = container.GetExportedValue<IUserSettingsProvider>();
                // A new container starts as the guest again, so the reads return the guest's
                // earlier values until root is forced.
                Assert.Equal("guest-plain", settings.GetCurentUserSetting<PanelSettings>().Layout);
                Assert.Equal("guest-secret", settings.GetCurentUserSetting<PanelSettings>(secure: true).Layout);
                container.GetExportedValue<IAuthService>().ForceLogin(AuthService.RootUserName);
                Assert.Equal("root-plain", settings.GetCurentUserSetting<PanelSettings>().Layout);
            }
        }
    }
}
