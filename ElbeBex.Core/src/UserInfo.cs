/*
 * View of a user built from UserData without the password hash. The permission list is copied, so
 * changing it leaves the stored record unchanged. ToString renders the object as JSON.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ElbeBex.Core
{
    public class UserInfo
    {
        public UserInfo(UserData userData)
        {
            UserName = userData.UserName;
            DisplayName = userData.DisplayName;
            Permissions = new List<string>(userData.Permissions);
        }

        public string UserName { get; set; }

        public string DisplayName { get; set; }

        public List<string> Permissions { get; set; }


        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
