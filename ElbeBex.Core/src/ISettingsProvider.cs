/*
 * Declares three settings contracts: typed settings by key, raw string storage by key, and typed
 * settings for the current user or all users, each with an optional secure string or flag.
 */
namespace ElbeBex.Core
{
    public interface ISettingsProvider
    {
        T GetSettings<T>(string key, string secureString = null) where T : new();
        void SaveSettings<T>(string key, T settings, string secureString = null);
    }

    public interface ISettingsStorage
    {
        /// <summary>
        /// Here settings travel as a string source, unlike the typed generic provider above.
        /// </summary>
        void Save(string key, string settingsSource, string secureString = null);
        string Load(string key, string secureString = null);
    }

    public interface IUserSettingsProvider
    {
        T GetAllUserSetting<T>(bool secure = false) where T : new();
        T GetCurentUserSetting<T>(bool secure = false) where T : new();
        void SetAllUserSetting<T>(T value, bool secure = false) where T : new();
        void SetCurentUserSetting<T>(T value, bool secure = false) where T : new();
    }
}
