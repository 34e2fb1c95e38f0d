// The shell's main-menu entry: the maker's menu-item view model (the same class stands in ElbeBex.Diag and ElbeBex.RcuV2).
using System;
using System.Collections.Generic;
using Caliburn.Micro;

namespace ElbeBex.Scripts
{
    /// <summary>
    /// Sub-entries live in the conductor's Items, and Caliburn's OneActive conductor keeps at most
    /// one of them active at a time.
    /// </summary>
    public class MenuItem : Conductor<MenuItem>.Collection.OneActive
    {
        private bool _isCheckable;
        private bool _isChecked;
		
        /// <summary>
        /// Chains to the sub-items constructor first, so Items is filled before DisplayName is set.
        /// </summary>
        public MenuItem(string displayName, IEnumerable<MenuItem> subItems) 
            : this(subItems)
        {
            DisplayName = displayName;            
        }

        /// <summary>
        /// New entries start visible and staying open on click, while IsCheckable and IsChecked
        /// start false.
        /// </summary>
        private bool _isVisible = true;
        private bool _staysOpenOnClick = true;
        
        public MenuItem(IEnumerable<MenuItem> subItems)
        {
            // The sequence is enumerated once here, so later changes to the caller's collection do
            // not reach Items.
            Items.AddRange(subItems);
        }

        public MenuItem() { }

        public bool StaysOpenOnClick
        {
            get { return _staysOpenOnClick; }
            set
            {
                // Each setter returns early on an unchanged value, so PropertyChanged fires only
                // on a real change.
                if (value == _staysOpenOnClick) return;
                _staysOpenOnClick = value;
                NotifyOfPropertyChange(() => StaysOpenOnClick);
            }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (value == _isVisible) return;
                _isVisible = value;
                NotifyOfPropertyChange(() => IsVisible);
            }
        }

        public bool IsCheckable
        {
            get { return _isCheckable; }
            set
            {
                if (value == _isCheckable) return;
                _isCheckable = value;
                NotifyOfPropertyChange(() => IsCheckable);
            }
        }

        /// <summary>
        /// Virtual so a subclass can react to checking; an override should call the base setter to
        /// keep the change notification.
        /// </summary>
        public virtual bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (value == _isChecked) return;
                _isChecked = value;
                NotifyOfPropertyChange(() => IsChecked);
            }
        }

        /// <summary>
        /// Does nothing here; a subclass overrides it to run the entry's action.
        /// </summary>
        public virtual void Execute() { }
    }

}
