/*
 * Wraps one profile for display, exposing it unchanged and seeding a bindable display name from
 * the profile's title.
 */
using System;
using Caliburn.Micro;
using ElbeBex.Core.Profiles;

namespace ElbeBex.RcuV2
{
    public class ProfileViewModel : PropertyChangedBase, IHaveDisplayName
    {
        private readonly IProfile _profile;
        private string _displayName;

        public ProfileViewModel(IProfile profile)
        {
            if (profile == null) throw new ArgumentNullException("profile");
            _profile = profile;
            DisplayName = profile.Info.Title;
        }

        public IProfile Profile
        {
            get { return _profile; }
        }

        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                // Assigning the same name raises no change notification, and a new name is stored
                // only here, never written back to the profile's title.
                if (value == _displayName) return;
                _displayName = value;
                NotifyOfPropertyChange(() => DisplayName);
            }
        }
    }
}
