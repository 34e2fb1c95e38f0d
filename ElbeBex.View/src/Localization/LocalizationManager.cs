/*
 * Shared MEF-exported manager for the UI language. It loads the current culture from saved
 * settings or from the thread culture, then applies it to the UI culture and to the default
 * Language of every WPF element. It also records a pending next language, which
 * GetLanguageSettings returns for saving. SetLocalization, SetNextLocalization and
 * GetLanguageSettings each run LoadSettings(null) first when nothing has been loaded, so any of
 * them may be called first.
 */
using System;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Markup;

namespace ElbeBex.View.Localization
{
    [Export(typeof(LocalizationManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class LocalizationManager
    {
        /// <summary>
        /// Static culture chosen by LoadSettings and applied by SetLocalization.
        /// </summary>
        private static CultureInfo _cultureInfo;

        /// <summary>
        /// Set once LoadSettings has run; guards the lazy default load in the public methods.
        /// </summary>
        private bool _isLoadingSettings;

        [ImportingConstructor]
        public LocalizationManager()
        {
        }

        public LanguageSetting CurrentLanguage { get; private set; }

        public LanguageSetting NextLanguage { get; private set; }

        public LanguageSetting[] AvailableLanguages { get; private set; }

        /// <summary>
        /// Keeps only the two-letter code, so a thread culture of en-US becomes neutral en. A null
        /// setting falls back to the thread culture, while a non-null setting must carry a non-null
        /// CurrentLanguage.
        /// </summary>
        public void LoadSettings(LocalizationSettings setting)
        {
            _cultureInfo = setting != null
                ? new CultureInfo(setting.CurrentLanguage.TwoLetterISOLanguageName.ToLower())
                : new CultureInfo(Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.ToLower());

            CurrentLanguage = new LanguageSetting
                              {
                                  EnglishName = _cultureInfo.EnglishName,
                                  TwoLetterISOLanguageName = _cultureInfo.TwoLetterISOLanguageName.ToLower()
                              };

            // Next starts equal to current, so saving with no pending change keeps the same
            // language.
            NextLanguage = CurrentLanguage;

            var russian = new CultureInfo("ru");

            var english = new CultureInfo("en");

            // The offered list is always Russian and English, whatever the input settings hold.
            AvailableLanguages = new[]
                                 {
                                     new LanguageSetting
                                     {
                                         EnglishName = russian.EnglishName,
                                         TwoLetterISOLanguageName = russian.TwoLetterISOLanguageName.ToLower()
                                     },
                                     new LanguageSetting
                                     {
                                         EnglishName = english.EnglishName,
                                         TwoLetterISOLanguageName = english.TwoLetterISOLanguageName.ToLower()
                                     }
                                 };

            _isLoadingSettings = true;
        }

        private XmlLanguage GetLanguage(CultureInfo cultureInfo)
        {
            return XmlLanguage.GetLanguage(cultureInfo.IetfLanguageTag);
        }

        /// <summary>
        /// Sets every FrameworkElement's default Language to the current culture's IETF tag. WPF
        /// rejects a second metadata override for the same type, so this may run only once per
        /// process.
        /// </summary>
        private void OverrideMetadata()
        {
            FrameworkElement
                .LanguageProperty
                .OverrideMetadata(
                    typeof(FrameworkElement),
                    new FrameworkPropertyMetadata(
                        GetLanguage(CultureInfo.CurrentCulture)));
        }

        public void SetLocalization()
        {
            if (!_isLoadingSettings)
            {
                LoadSettings(null);
                _isLoadingSettings = true;
            }

            CultureManager.UICulture = _cultureInfo;

            // Forces a dot separator on that culture object; for example, Russian's comma becomes
            // a dot.
            CultureManager.UICulture.NumberFormat.NumberDecimalSeparator = ".";

            OverrideMetadata();
        }

        public void SetNextLocalization(CultureInfo cultureInfo)
        {
            if (!_isLoadingSettings)
            {
                LoadSettings(null);
                _isLoadingSettings = true;
            }

            // A null culture only triggers the default load and leaves NextLanguage unchanged.
            if (cultureInfo == null)
                return;

            // Only the pending choice changes here; the active culture and CurrentLanguage stay as
            // they are.
            NextLanguage = new LanguageSetting
                           {
                               EnglishName = cultureInfo.EnglishName,
                               TwoLetterISOLanguageName = cultureInfo.TwoLetterISOLanguageName.ToLower()
                           };
        }

        public LocalizationSettings GetLanguageSettings()
        {
            if (!_isLoadingSettings)
            {
                LoadSettings(null);
                _isLoadingSettings = true;
            }

            // NextLanguage is returned as CurrentLanguage, so passing this result to a later
            // LoadSettings applies the pending choice.
            return new LocalizationSettings
                   {
                       CurrentLanguage = NextLanguage,
                       AvailableLanguages = AvailableLanguages
                   };
        }
    }

    public class LocalizationSettings
    {
        public LanguageSetting CurrentLanguage { get; set; }

        public LanguageSetting[] AvailableLanguages { get; set; }
    }

    public class LanguageSetting
    {
        public string EnglishName { get; set; }

        public string TwoLetterISOLanguageName { get; set; }
    }
}
