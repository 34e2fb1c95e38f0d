/*
 * Wraps one permission as a checkbox row, copying its name, group and display name. It reports
 * every real change of IsChecked to the owner through a callback.
 */
using System;
using System.Linq.Expressions;
using Caliburn.Micro;
using ElbeBex.Core;

namespace ElbeBex.View
{
    public class PermissionViewModel : PropertyChangedBase, IHaveDisplayName
    {
        private readonly Action _changedCallBack;

        /// <summary>
        /// changedCallBack must not be null, because it is called without a check whenever
        /// IsChecked changes.
        /// </summary>
        public PermissionViewModel(UserPermission perm, Action changedCallBack)
        {
            _changedCallBack = changedCallBack;
            PermissionName = perm.Name;
            Group = perm.Group;
            DisplayName = perm.DisplayName;
        }

        private bool _isChecked;

        public string PermissionName { get; set; }
        public string DisplayName { get; set; }
        public string Group { get; set; }


        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                // Setting the same value returns early, so the callback fires only on a real
                // toggle; it runs before the change notification.
                if (value.Equals(_isChecked)) return;
                _isChecked = value;
                _changedCallBack();
                NotifyOfPropertyChange(() => IsChecked);
            }
        }
    }
}
