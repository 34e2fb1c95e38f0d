/*
 * Store backed by an IConfiguration section of type AclServiceConfigStoreConfig. The constructor
 * loads users and groups from it, and each hook reads the whole config, changes its list and
 * writes the config back with Set. Names are matched with NameComparer, the same rule the base
 * cache uses.
 */
using System;
using CommonKit.Configuration;

namespace CommonKit.Acl.Store.Config
{
    public class AclServiceConfigStore : AclServiceStoreBase
    {
        private readonly IConfiguration _configService;

        public AclServiceConfigStore(IConfiguration configService)
        {
            if (configService == null)
            {
                throw new ArgumentNullException(nameof(configService));
            }

            _configService = configService;

            var config = _configService.Get<AclServiceConfigStoreConfig>();

            // Null Users or Groups in the loaded config make InternalInit throw
            // ArgumentNullException.
            InternalInit(config.Users, config.Groups);
        }

        protected override void InternalGroupCreate(AclStoreGroup @group)
        {
            var config = _configService.Get<AclServiceConfigStoreConfig>();
            // Appends without looking for an existing entry; the base class calls this only for
            // names not in its cache.
            config.Groups.Add(group);
            _configService.Set(config);
        }

        protected override void InternalGroupUpdate(AclStoreGroup @group)
        {
            var config = _configService.Get<AclServiceConfigStoreConfig>();
            // FindIndex returns -1 when no entry matches, and indexing with -1 throws
            // ArgumentOutOfRangeException, so the entry must already be in the config.
            config.Groups[config.Groups.FindIndex(a => AclRules.NameComparer.Equals(a.Name, group.Name))] = group;
            _configService.Set(config);
        }

        protected override void InternalUserCreate(AclStoreUser user)
        {
            var config = _configService.Get<AclServiceConfigStoreConfig>();
            config.Users.Add(user);
            _configService.Set(config);
        }

        protected override void InternalUserUpdate(AclStoreUser user)
        {
            var config = _configService.Get<AclServiceConfigStoreConfig>();
            config.Users[config.Users.FindIndex(a => AclRules.NameComparer.Equals(a.Name, user.Name))] = user;
            _configService.Set(config);
        }

        protected override void InternalUserDelete(string uid)
        {
            var config = _configService.Get<AclServiceConfigStoreConfig>();
            // As with updates, a uid absent from the config gives -1, and RemoveAt then throws
            // ArgumentOutOfRangeException.
            config.Users.RemoveAt(config.Users.FindIndex(a => AclRules.NameComparer.Equals(a.Name, uid)));
            _configService.Set(config);
        }

        protected override void InternalGroupDelete(string gid)
        {
            var config = _configService.Get<AclServiceConfigStoreConfig>();
            config.Groups.RemoveAt(config.Groups.FindIndex(a => AclRules.NameComparer.Equals(a.Name, gid)));
            _configService.Set(config);
        }
    }
}
