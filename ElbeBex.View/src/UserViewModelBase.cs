/*
 * Shared bindable state for the new-user and edit-user editors: names, password, description, a
 * list of permission checkboxes and a changes flag. Changing DisplayName marks the user as changed
 * and rebuilds Description from a resource prefix and the current UserName. Changing Password sets
 * IsPasswodChanged. IsNew lets the view tell the two editors apart.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using Caliburn.Micro;
using ElbeBex.View.Properties;

namespace ElbeBex.View
{
    public abstract class UserViewModelBase : PropertyChangedBase, IHaveDisplayName
    {
        private bool _hasChanges;
        private string _displayName;
        private string _description;
        private string _userName;
        private string _password;
        private bool _isPasswodChanged;

        public UserViewModelBase()
        {
            // Created here so subclass constructors can fill it; the private setter keeps the same
            // collection instance for the object's lifetime.
            Permissions = new BindableCollection<PermissionViewModel>();
        }

        public BindableCollection<PermissionViewModel> Permissions { get; private set; }

        public bool HasChanges
        {
            get { return _hasChanges; }
            set
            {
                if (value.Equals(_hasChanges)) return;
                _hasChanges = value;
                NotifyOfPropertyChange(() => HasChanges);
            }
        }

        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                if (value == _displayName) return;
                _displayName = value;
                // UpdateChanges runs before the notification, so Description is already current
                // when DisplayName listeners react.
                UpdateChanges();
                NotifyOfPropertyChange(() => DisplayName);

            }
        }

        public string UserName
        {
            get { return _userName; }
            set
            {
                // Unlike DisplayName, changing UserName does not set HasChanges or rebuild
                // Description.
                if (value == _userName) return;
                _userName = value;
                NotifyOfPropertyChange(() => UserName);
            }
        }

        public bool IsPasswodChanged
        {
            get { return _isPasswodChanged; }
            set
            {
                if (value.Equals(_isPasswodChanged)) return;
                _isPasswodChanged = value;
                NotifyOfPropertyChange(() => IsPasswodChanged);
            }
        }

        public string Password
        {
            get { return _password; }
            set
            {
                if (value == _password) return;
                _password = value;
                // Any real change, even back to an earlier text, sets IsPasswodChanged; nothing in
                // this class resets it.
                IsPasswodChanged = true;
                NotifyOfPropertyChange(() => Password);
            }
        }

        protected void UpdateChanges()
        {
            HasChanges = true;
            // Reads UserName at call time; a later change to UserName alone does not refresh this
            // text.
            Description = Resources.UserViewModelBase_UpdateChanges_User_Name + UserName;
        }

        public string Description
        {
            get { return _description; }
            set
            {
                if (value == _description) return;
                _description = value;
                NotifyOfPropertyChange(() => Description);
            }
        }

        /// <summary>
        /// True for NewUserViewModel and false for EditUserViewModel.
        /// </summary>
        public abstract bool IsNew { get; }
    }
}
