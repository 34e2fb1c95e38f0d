/*
 * Plain view-model classes for users, groups, a user's last recorded action, and claim groups.
 * AclUserGroup holds a tree of child groups and users and renders it as indented text through
 * Print, which ToString drives with a StringWriter at level zero.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace CommonKit.Acl
{
    public class UserAction
    {
        public UserAction(DateTime dateTime, string userName, string userAddress)
        {
            DateTime = dateTime;
            UserName = userName;
            UserAddress = userAddress;
        }

        public DateTime DateTime { get; set; }
        public string UserName { get; set; }
        public string UserAddress { get; set; }
    }

    public class AclObject
    {
        public string Id { get; set; }
        public DateTime CreatedAt { get; set; }
        public string CreatedBy { get; set; }
        public string ParentGroupId { get; set; }
        public string DisplayName { get; set; }

        /// <summary>
        /// Returns only Id, which is what Print writes for each user in a group listing.
        /// </summary>
        public override string ToString()
        {
            return Id;
        }
    }

    public class AclUserGroup : AclObject
    {
        public IEnumerable<AclUser> Users { get; set; }
        public IEnumerable<AclUserGroup> Groups { get; set; }
        public bool CanEdit { get; set; }


        /// <summary>
        /// Writes this group's line indented by level spaces, then recurses into child groups at
        /// level+1, then lists users at level+1; null Groups or Users are skipped. Example: group
        /// users (CanEdit false) holding user root and child group admins (CanEdit true) prints
        /// "users[-]:", then " admins[w]:", then " root".
        /// </summary>
        public void Print( StringWriter wrt, int level)
        {
            string groupIndent = new string(Enumerable.Range(0, level).Select(_ => ' ').ToArray());
            string userIndent = new string(Enumerable.Range(0, level + 1).Select(_ => ' ').ToArray());

            wrt.Write(groupIndent);
            wrt.Write(Id);
            wrt.Write('[');
            wrt.Write(CanEdit ? 'w' : '-');
            wrt.WriteLine("]:");

            if (Groups != null)
                foreach (AclUserGroup group in Groups)
                {
                    group.Print(wrt, level + 1);
                }

            if (Users != null)
                foreach (AclUser user in Users)
                {
                    wrt.Write(userIndent);
                    // WriteLine(object) calls ToString, so each user prints as its Id.
                    wrt.WriteLine(user);
                }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            using (var wrt = new StringWriter(sb))
            {
                Print(wrt, 0);
            }
            return sb.ToString();
        }
    }

    public class AclUser : AclObject
    {
        public bool IsOnline { get; set; }
        public AclLastAction LastAction { get; set; }
    }

    public class AclLastAction
    {
        public DateTime DateTime { get; set; }
        public string Address { get; set; }
    }

    public class AclClaimsGroup
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public string Desc { get; set; }
        public IEnumerable<AclClaim> Items { get; set; }
    }

    public class AclClaim
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public string Desc { get; set; }
        public bool Enabled { get; set; }
    }
}
