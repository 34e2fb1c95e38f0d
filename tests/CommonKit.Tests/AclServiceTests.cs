/*
 * Tests an ACL service over a configuration store. CreateService seeds an admin holding the
 * manage-users claim, and each test then drives the service as that admin. The first test runs two
 * services one after the other over the same JSON file, so what the first saves must be read back
 * by the second. The other tests use in-memory configuration and check refusals and password
 * checks.
 */
using System;
using System.Linq;
using CommonKit.Acl;
using CommonKit.Acl.Store;
using CommonKit.Acl.Store.Config;
using CommonKit.Configuration;
using ElbeBex.Core.Config.Json;
using Xunit;

namespace CommonKit.Tests
{
    public class AclServiceTests
    {
        private const string Admin = "admin";

        private static AclService CreateService(IConfiguration config)
        {
            var store = new AclServiceConfigStore(config);
            // On the second run over the same file the admin is already saved, so it is not added
            // twice.
            if (!store.UserExist(Admin))
                store.CreateBuiler().AddUser(Admin, ManageUsersClaim.Name).Build();
            return new AclService(store);
        }

        [Fact]
        public void CreatesMovesAndDeletesUsersAndGroups_InTheConfigurationStore()
        {
            using var folder = new TempFolder();
            var file = System.IO.Path.Combine(folder.Path, "acl.json");
            using (var acl = CreateService(new JsonOneFileConfiguration(file)))
            {
                acl.CreateGroup(Admin, new AclGroupCreate("ops", "users", "Operators"));
                acl.CreateGroup(Admin, new AclGroupCreate("night", "users", "Night shift"));
                acl.CreateUser(Admin, new AclUserCreate("bob", "users", "Bob", "Secret1"));
                acl.MoveUser(Admin, "bob", "ops");
                acl.MoveGroup(Admin, "night", "ops");
                // Night now sits under ops, so putting ops under night would make a loop.
                Assert.Throws<AclCircularDependencyException>(() => acl.MoveGroup(Admin, "ops", "night"));
            }

            // A new store over the same file sees the saved tree.
            using (var acl = CreateService(new JsonOneFileConfiguration(file)))
            {
                var ops = acl.GetUsersTree(Admin).Groups.Single(g => g.Id == "ops");
                Assert.Equal(new[] { "bob" }, ops.Users.Select(u => u.Id));
                Assert.Equal(new[] { "night" }, ops.Groups.Select(g => g.Id));

                acl.DeleteUser(Admin, "bob");
                acl.DeleteGroup(Admin, "ops");
                var tree = acl.GetUsersTree(Admin);
                Assert.Empty(tree.Groups);
                // Only root and the seeded admin remain; descending order puts "root" before
                // "admin" because 'r' sorts after 'a'.
                Assert.Equal(new[] { "root", Admin }, tree.Users.Select(u => u.Id).OrderByDescending(a => a));
            }
        }

        [Fact]
        public void RefusesASecondRootAndBadNames()
        {
            var config = new MemoryConfiguration();
            var section = config.Get<AclServiceConfigStoreConfig>();
            section.Groups.Add(new AclStoreGroup { Name = "others", ParentGroupId = null });
            // The section already holds "users" as its parentless group, so adding "others" gives
            // two roots; the message names both as "users,others".
            var ex = Assert.Throws<ArgumentNullException>(() => new AclServiceConfigStore(config));
            Assert.Contains("users,others", ex.Message);

            using (var acl = CreateService(new MemoryConfiguration()))
            {
                // The root group "users" already exists, and creating it again is refused as
                // forbidden.
                Assert.Throws<AclAccessForbiddenException>(() => acl.CreateGroup(Admin, new AclGroupCreate("users", "users", "Again")));
                // A uid that starts with a digit is rejected, and the exception names the field
                // "Uid".
                var bad = Assert.Throws<AclArgumentException>(() => acl.CreateUser(Admin, new AclUserCreate("1bob", "users", "Bob", "Secret1")));
                Assert.Equal("Uid", bad.FieldName);
                Assert.Throws<AclArgumentException>(() => acl.CreateUser(Admin, new AclUserCreate("bob", "users", "Bob", "weak")));
                // A password needs an upper-case letter too.
                Assert.Throws<AclArgumentException>(() => acl.CreateUser(Admin, new AclUserCreate("bob", "users", "Bob", "secret1")));
                // Calling as root instead of the seeded admin is forbidden.
                Assert.Throws<AclAccessForbiddenException>(() => acl.CreateUser("root", new AclUserCreate("eve", "users", "Eve", "Secret1")));
            }
        }

        [Fact]
        public void ChecksAPassword()
        {
            using (var acl = CreateService(new MemoryConfiguration()))
            {
                acl.CreateUser(Admin, new AclUserCreate("bob", "users", "Bob", "Secret1"));
                Assert.True(acl.ValidatePassword("bob", "Secret1"));
                // The check is case sensitive, and an unknown user gives false instead of
                // throwing.
                Assert.False(acl.ValidatePassword("bob", "secret1"));
                Assert.False(acl.ValidatePassword("nobody", "Secret1"));
                // The placeholder root hash matches no password.
                Assert.False(acl.ValidatePassword("root", "ROOT_PASSWORD_HASH_PLACEHOLDER"));
            }
        }
    }
}
