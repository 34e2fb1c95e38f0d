/*
 * Builds the language section of the settings. The constructor wraps each language the
 * localization manager offers in a LanguageViewModel, activates them as items, and then picks the
 * initial selection. Choosing a language passes it to the manager as the next language. It also
 * sets IsChangedLanguage when that language differs from the running one. SaveSettings later
 * writes the manager's language settings through the user settings provider on a background task.
 */
namespace ElbeBex.View
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;

    using Caliburn.Micro;

    using Localization;

    using NLog;

    using ElbeBex.Core;

    /// <summary>
    /// View-model настроек локализации.
    /// </summary>
    public class LanguageSettingsViewModel : Conductor<LanguageViewModel>.Collection.OneActive, ISettingsSectionViewModel
    {
        #region Fields

        /// <summary>
        /// Выбранный язык.
        /// </summary>
        private LanguageViewModel _selectedLanguage;

        /// <summary>
        /// Менеджер локализации.
        /// </summary>
        private readonly LocalizationManager _localizationManager;

        /// <summary>
        /// Признак, что требуется перезапуск приложения для сохранения приложения на новом языке.
        /// </summary>
        private bool _isChangedLanguage;

        /// <summary>
        /// Логгер.
        /// </summary>
        private readonly NLog.Logger _logger = LogManager.GetCurrentClassLogger();

        #endregion

        /// <summary>
        /// Создает экземпляр <see cref="LanguageSettingsViewModel"/>.
        /// </summary>
        public LanguageSettingsViewModel()
        {
            DisplayName = Properties.Resources.LanguageSettingsViewModel_LanguageSettingsViewModel_Language_Selection;
            OrderIndex = 4; // делаем, чтобы самый нижний
            IsAvalable = true;
            IsChangedLanguage = false;
            // The manager must be resolved here, before the loop and UpdateLanguageMenus, because
            // both of them read it.
            _localizationManager = IoC.Get<LocalizationManager>();
            foreach (var item in _localizationManager.AvailableLanguages)
            {
                    // Caliburn's OneActive conductor adds each item to Items and makes it the
                    // active one, so after the loop the last language is active. The selection
                    // shown to the user is set separately by UpdateLanguageMenus.
                    ActivateItem(new LanguageViewModel(item.TwoLetterISOLanguageName));
            }

            UpdateLanguageMenus();
        }

        /// <summary>
        /// Обновляет меню языков.
        /// </summary>
        private void UpdateLanguageMenus()
        {
            // Matches items by two-letter code against the manager's next language and falls back
            // to the "ru" item. For example, next language en with items ru and en selects en,
            // while items ru and de select ru.
            var value = Items.FirstOrDefault(a => a.TwoLetterIsoLanguageName.Equals(_localizationManager.NextLanguage.TwoLetterISOLanguageName)) ?? Items.FirstOrDefault(a => a.TwoLetterIsoLanguageName.Equals("ru"));
            SelectedLanguage = value;
        }

        /// <summary>
        /// Выделяет заданный элемент.
        /// </summary>
        /// <param name="item">  Элемент.</param>
        public override sealed void ActivateItem(LanguageViewModel item)
        {
            // Being sealed, this method cannot dispatch to a derived override when the constructor
            // calls it.
            base.ActivateItem(item);
        }

        /// <summary>
        /// Выбранный язык.
        /// </summary>
        public LanguageViewModel SelectedLanguage
        {
            get { return _selectedLanguage; }
            set
            {
                if (Equals(value, _selectedLanguage))
                {
                    return;
                }

                _selectedLanguage = value;
                
                // The manager's NextLanguage is read back on the next line, so the flag reflects
                // what the manager stored.
                _localizationManager.SetNextLocalization(_selectedLanguage.CultureInfo);
                // Compares English names case-insensitively. For example, running English and
                // choosing Russian gives true, and choosing English again resets the flag to
                // false.
                IsChangedLanguage = !_localizationManager.CurrentLanguage.EnglishName.Equals(_localizationManager.NextLanguage.EnglishName, StringComparison.OrdinalIgnoreCase);
                NotifyOfPropertyChange(() => SelectedLanguage);
            }
        }

        /// <summary>
        /// Признак, что язык был изменен, требуется перезапуск.
        /// </summary>
        public bool IsChangedLanguage
        {
            get { return _isChangedLanguage; }
            set
            {
                if (value == _isChangedLanguage)
                {
                    return;
                }

                _isChangedLanguage = value;
                NotifyOfPropertyChange(() => IsChangedLanguage);
            }
        }

        /// <summary>
        /// Порядок контрола.
        /// </summary>
        public int OrderIndex { get; private set; }

        /// <summary>
        /// Идентификатор контрола.
        /// </summary>
        public string Id
        {
            get { return "lang"; }
        }

        /// <summary>
        /// Должен ли контрол быть доступен.
        /// </summary>
        public bool IsAvalable { get; private set; }

        /// <summary>
        /// Сохраняет настройки.
        /// </summary>
        /// <returns>Задача.</returns>
        public Task SaveSettings()
        {
            // LongRunning asks the scheduler for a dedicated thread. Failures surface only through
            // the returned task.
            return Task.Factory.StartNew(() => 
            {
                 _logger.Debug(string.Format("Save Localization Settings : {0}", _localizationManager.NextLanguage));
                 var settingsProvider = IoC.Get<IUserSettingsProvider>();
                 // These settings come from the manager, so the language last passed to
                 // SetNextLocalization is the one written.
                 var settings = _localizationManager.GetLanguageSettings();
                 settingsProvider.SetAllUserSetting(settings);
            },
            TaskCreationOptions.LongRunning);
        }
    }
}
