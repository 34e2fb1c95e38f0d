/*
 * Configuration section under key Acl that holds the store's users and groups. Its defaults give
 * one root group, users, with a user root inside it, so a fresh config passes the single-root
 * check in InternalInit.
 */
using System.Collections.Generic;
using CommonKit.Configuration;

namespace CommonKit.Acl.Store.Config
{
    public class AclServiceConfigStoreConfig : ExtendedConfig
    {
        public List<AclStoreUser> Users { get; set; }
        public List<AclStoreGroup> Groups { get; set; }

        public AclServiceConfigStoreConfig() : base((ConfigurationKey)"Acl")
        {
            Groups = new List<AclStoreGroup>()
            {
                new AclStoreGroup()
                {
                    Name = "users",
                    ParentGroupId = null,
                    DisplayName = "Users",
                },
            };
            Users = new List<AclStoreUser>()
            {
                new AclStoreUser()
                {
                    Name = "root", 
                    DisplayName = "root", 
                    ParentGroupId = "users",
                    PasswordHash =
                        "ROOT_PASSWORD_HASH_PLACEHOLDER"
                }
            };
        }

        /// <summary>
        /// Performs no checks, so any users and groups are accepted here.
        /// </summary>
        public override void InternalValidate()
        {
            
        }
    }
}
