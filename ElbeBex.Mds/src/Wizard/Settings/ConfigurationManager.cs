/*
 * Loads and saves per-user maps of string keys to bool flags for the VOR and ILS script sets,
 * through the IUserSettingsProvider taken from IoC. Each set has its own wrapper class, and
 * ScriptSetType selects the wrapper on both load and save.
 */
namespace ElbeBex.Mds.Wizard.Settings
{
    using Caliburn.Micro;
    using Core;
    using System.Collections.Generic;

    public class IlsScriptsSet
    {
        public IlsScriptsSet()
        {
            Set = new Dictionary<string, bool>();
        }

        public IlsScriptsSet(Dictionary<string, bool> set)
        {
            Set = set;
        }

        public Dictionary<string, bool> Set { get; }
    }

    public class VorScriptsSet
    {
        public VorScriptsSet()
        {
            Set = new Dictionary<string, bool>();
        }

        public VorScriptsSet(Dictionary<string, bool> set)
        {
            Set = set;
        }

        public Dictionary<string, bool> Set { get; set; }
    }

    public class ConfigurationManager
    {
        public Dictionary<string, bool> LoadSettings(ScriptSetType type)
        {
            // If the provider or its stored set is null, the ?. chain returns null, so callers
            // must handle a null map.
            var provider = IoC.Get<IUserSettingsProvider>();

            switch (type)
            {
                case ScriptSetType.Vor:
                    return provider?.GetAllUserSetting<VorScriptsSet>()?.Set;
                case ScriptSetType.Ils:
                    return provider?.GetAllUserSetting<IlsScriptsSet>()?.Set;
                default:
                    // Any ScriptSetType other than Vor or Ils throws, on load and on save alike.
                    throw new System.ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        public void SaveSettings(ScriptSetType type, Dictionary<string, bool> set)
        {
            var provider = IoC.Get<IUserSettingsProvider>();

            switch (type)
            {
                case ScriptSetType.Vor:
                    // The wrapper holds the caller's dictionary reference, and a null provider
                    // means nothing is saved.
                    provider?.SetAllUserSetting(new VorScriptsSet(set));
                    break;
                case ScriptSetType.Ils:
                    provider?.SetAllUserSetting(new IlsScriptsSet(set));
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
    }
}
