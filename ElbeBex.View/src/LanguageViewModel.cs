namespace ElbeBex.View
{
    using System.Globalization;

    using Caliburn.Micro;

    /// <summary>
    /// View-model языка.
    /// </summary>
    public class LanguageViewModel : PropertyChangedBase, IHaveDisplayName
    {
        /// <summary>
        /// Отображаемое имя языка.
        /// </summary>
        private string _displayName;

        /// <summary>
        /// Создает экземпляр <see cref="LanguageViewModel"/>.
        /// </summary>
        /// <param name="twoLetterIsoLanguageName">Two letter ISO language name.</param>
        public LanguageViewModel(string twoLetterIsoLanguageName)
        {
            TwoLetterIsoLanguageName = twoLetterIsoLanguageName;
            // The culture is built from the two-letter code. An unknown code makes CultureInfo
            // throw CultureNotFoundException.
            CultureInfo = new CultureInfo(TwoLetterIsoLanguageName);
            DisplayName = GetDisplayName(CultureInfo);
        }

        /// <summary>
        /// Отображаемое имя.
        /// </summary>
        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                if (value == _displayName)
                {
                    return;
                }

                _displayName = value;
                NotifyOfPropertyChange(() => DisplayName);
            }
        }

        /// <summary>
        /// Двухбуквенный ISO-код.
        /// </summary>
        public string TwoLetterIsoLanguageName { get; private set; }

        /// <summary>
        /// Информация о культуре.
        /// </summary>
        public CultureInfo CultureInfo { get; private set; }

        private static string GetDisplayName(CultureInfo cultureInfo)
        {
            var name = cultureInfo.NativeName;
            // Only the first character is upper-cased, e.g. "русский" becomes "Русский". An empty
            // native name would throw here.
            return char.ToUpper(name[0]) + name.Substring(1, name.Length - 1);
        }
    }
}
