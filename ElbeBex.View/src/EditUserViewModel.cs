/*
 * Prepares an existing user's record for editing. The constructor copies the record's names and
 * builds one checkbox per permission the auth service knows, ticking those the user already holds.
 * GetUserInfo writes the edited state back into that same record and returns it.
 */
using System.Linq;
using Caliburn.Micro;
using ElbeBex.Core;

namespace ElbeBex.View
{
    public class EditUserViewModel : UserViewModelBase
    {
        private readonly UserInfo _userInfo;
        private IAuthService _auth;

        public EditUserViewModel(UserInfo userInfo)
        {
            _userInfo = userInfo;
            _auth = IoC.Get<IAuthService>();
            // UserName is assigned before DisplayName because the DisplayName setter builds
            // Description from UserName.
            UserName = _userInfo.UserName;
            DisplayName = _userInfo.DisplayName;
            Permissions.AddRange(_auth.GetPermissions().Select(a => new PermissionViewModel(a, () => HasChanges = true)));

            // A held permission that the service does not list is skipped, so it gets no checkbox
            // and GetUserInfo will drop it.
            foreach (var permission in _userInfo.Permissions)
            {
                var item = Permissions.FirstOrDefault(a => a.PermissionName == permission);
                if (item == null)
                {
                    continue;
                }
                item.IsChecked = true;
            }

        }


        public UserInfo GetUserInfo()
        {
            // Clearing first means the result holds exactly the currently ticked permissions, in
            // the service's order.
            _userInfo.Permissions.Clear();
            _userInfo.Permissions.AddRange(Permissions.Where(a => a.IsChecked).Select(a => a.PermissionName));
            _userInfo.UserName = UserName;
            _userInfo.DisplayName = DisplayName;
            return _userInfo;
        }

        public override bool IsNew
        {
            get { return false; }
        }
    }
}
