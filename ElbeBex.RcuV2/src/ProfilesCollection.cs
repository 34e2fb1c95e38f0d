/*
 * Lists the stored profiles of one type as the conductor's items and keeps one reserved profile,
 * titled "__LAST_STATE__", apart as StateProfile. The constructor checks its arguments, fills
 * Items from storage, then resolves StateProfile. UpdateProfiles can be called again later to
 * rebuild Items. OpenProfileFolder works only when the storage is a JSON file storage.
 */
using System;
using System.Linq;
using Caliburn.Micro;
using NLog;
using ElbeBex.Core.Profiles;
using ElbeBex.Core.Profiles.JsonFileStorage;

namespace ElbeBex.RcuV2
{
    public class ProfilesCollection:
        Conductor<ProfileViewModel>.Collection.OneActive
    {
        private readonly IWindowManager _windowManager;
        private readonly IProfileStorage _storage;
        private readonly string _profileType;
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public ProfilesCollection(IWindowManager windowManager, IProfileStorage storage, string profileType)
        {
            if (windowManager == null) throw new ArgumentNullException("windowManager");
            if (storage == null) throw new ArgumentNullException("storage");
            if (profileType == null) throw new ArgumentNullException("profileType");
            _logger.Debug("Try load profile collection with type '{0}'", profileType);

            _windowManager = windowManager;
            _storage = storage;
            _profileType = profileType;

            DisplayName = RS.ProfilesCollection_DisplayName;
            UpdateProfiles();
            // Runs after Items is filled, so a reserved profile that Create adds here is not in
            // Items, and later rebuilds leave it out by its title.
            StateProfile = GetLastStateProfile();
        }

        public void UpdateProfiles()
        {
            // Rebuilds from scratch: old view models are dropped and a new one is made for each
            // matching profile.
            Items.Clear();
            // Type matching ignores case here but is case-sensitive in the reserved-profile check,
            // so with _profileType "Rcu" a reserved profile stored under "RCU" stays in the list.
            Items.AddRange(
                _storage.Profiles
                    .Where(c => c.Info.Type.Equals(_profileType,
                        StringComparison.InvariantCultureIgnoreCase))
                    .Where(c => !IsLastLastStateProfile(c))
                    .Select(c => new ProfileViewModel(c)));

            _logger.Trace("Profiles updated: {0}", string.Join(",", Items.Select(c => c.DisplayName)));
        }

        private ProfileViewModel GetLastStateProfile()
        {
            var profile = _storage.Profiles.FirstOrDefault(IsLastLastStateProfile);
            // Reuses the first reserved profile found in storage; if there is none, one is added
            // to storage through Create.
            return profile != null ? new ProfileViewModel(profile) : Create(GetLastStateProfileName());
        }

        public ProfileViewModel StateProfile { get; private set; }

        private bool IsLastLastStateProfile(IProfile profile)
        {
            var name = GetLastStateProfileName();
            return profile.Info.Title == name && profile.Info.Type == _profileType;
        }
        
        private string GetLastStateProfileName()
        {
            return "__LAST_STATE__";
        }

        public ProfileViewModel Create(string title)
        {
            _logger.Trace("Create new profile '{0}'", title);
            // The new view model is returned but does not appear in Items until UpdateProfiles
            // runs again.
            return new ProfileViewModel(_storage.Add(title, _profileType));
        }

        public void OpenProfileFolder()
        {
            var jsonFileProfileStorage = _storage as JsonFileProfileStorage;
            if (jsonFileProfileStorage != null)
            {
                try
                {
                    // Errors from starting the shell are logged and not rethrown.
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(jsonFileProfileStorage.Folder) { UseShellExecute = true });
                }
                catch (Exception ex)
                {
                    _logger.Error(ex,
                        string.Format("Can't open profile storage {0}", jsonFileProfileStorage.Folder));
                }
            }
        }
    }
}
