/*
 * Scopes typed settings either to all users or to the current user, and passes them to
 * ISettingsProvider. The storage key is built from a prefix and the short name of the settings
 * type. When secure is set, the prefix itself becomes the secure string, so that data is encrypted
 * with "ALL_USERS" or with the user name. Current-user calls read CurrentUser on every call, so
 * they follow a change of user.
 */
using System;
using System.ComponentModel.Composition;

namespace ElbeBex.Core
{
    [Export(typeof(IUserSettingsProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class UserSettingProvider : IUserSettingsProvider
    {
        private const string AllUsersKey = "ALL_USERS";

        private readonly ISettingsProvider _settingsProvider;
        private readonly IAuthService _userManager;

        [ImportingConstructor]
        public UserSettingProvider(ISettingsProvider settingsProvider, IAuthService userManager)
        {
            _settingsProvider = settingsProvider;
            _userManager = userManager;
        }

        public T GetAllUserSetting<T>(bool secure = false) where T : new()
        {
            // Example: GetAllUserSetting<UiOptions>() uses the key "ALL_USERS.UiOptions".
            // Type.Name omits the namespace, so two types with the same short name share a key.
            var key = AllUsersKey + '.' + typeof(T).Name;
            var secureString = secure ? AllUsersKey : null;
            return _settingsProvider.GetSettings<T>(key, secureString);
        }

        public void SetAllUserSetting<T>(T value, bool secure = false) where T : new()
        {
            var key = AllUsersKey + '.' + typeof(T).Name;
            var secureString = secure ? AllUsersKey : null;
            _settingsProvider.SaveSettings(key, value, secureString);
        }

        public T GetCurentUserSetting<T>(bool secure = false) where T : new()
        {
            // For user "bob" and type UiOptions the key is "bob.UiOptions". CurrentUser must not
            // be null here, because there is no guest fallback.
            var key = _userManager.CurrentUser.UserName + '.' + typeof(T).Name;
            var secureString = secure ? _userManager.CurrentUser.UserName : null;

            if (key.Equals(AllUsersKey))
                throw new Exception($"Could't save current user settings. Illegal setting key. Key could'n start with {key}");

            return _settingsProvider.GetSettings<T>(key, secureString);
        }

        public void SetCurentUserSetting<T>(T value, bool secure = false) where T : new()
        {
            // Builds the same key and secure string as GetCurentUserSetting, so a value saved here
            // loads back there only with the same secure flag.
            var key = _userManager.CurrentUser.UserName + '.' + typeof(T).Name;
            var secureString = secure ? _userManager.CurrentUser.UserName : null;

            if (key.Equals(AllUsersKey))
                throw new Exception($"Could't save current user settings. Illegal setting key. Key could'n start with {key}");

            _settingsProvider.SaveSettings(key, value, secureString);
        }
    }
}
