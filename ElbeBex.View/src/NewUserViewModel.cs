/*
 * Prepares a new user for the user editor. The auth service supplies the blank record, and the
 * constructor mirrors its names and preset permissions into the bindable state. GetUserInfo copies
 * the edited state back into that same record and returns it.
 */
using System.Linq;
using Caliburn.Micro;
using ElbeBex.Core;

namespace ElbeBex.View
{
    public class NewUserViewModel : UserViewModelBase
    {
        private readonly IAuthService _auth;
        private readonly UserInfo _newUser;

        public NewUserViewModel()
        {
            _auth = IoC.Get<IAuthService>();
            // The service decides the initial name and preset permissions; this one record
            // instance is kept for the whole dialog.
            _newUser = _auth.CreateNewUser();
            UserName = _newUser.UserName;
            DisplayName = _newUser.DisplayName;
            Permissions.AddRange(_auth.GetPermissions().Select(a => new PermissionViewModel(a, () => HasChanges = true)));

            foreach (var permission in _newUser.Permissions)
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
            // Rebuilt from the checkboxes so that only ticked permissions remain.
            _newUser.Permissions.Clear();
            _newUser.Permissions.AddRange(Permissions.Where(a=>a.IsChecked).Select(a=>a.PermissionName));
            _newUser.UserName = UserName;
            _newUser.DisplayName = DisplayName;
            return _newUser;
        }

        public override bool IsNew
        {
            get { return true; }
        }
    }
}
