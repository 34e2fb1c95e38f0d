/*
 * Stored account record that AuthRepository serializes as JSON. Permissions starts as an empty
 * list, and UserInfo copies every field except PasswordHash.
 */
using System.Collections.Generic;

namespace ElbeBex.Core
{
    public class UserData
    {

        public UserData()
        {
            Permissions = new List<string>();
        }
        public string UserName { get; set; }

        public string PasswordHash { get; set; }

        public string DisplayName { get; set; }

        public List<string> Permissions { get; set; }

      

    }
}
