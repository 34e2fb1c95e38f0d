namespace ElbeBex.View
{
    /// <summary>
    /// Представление для <see cref="LanguageSettingsViewModel"/>.
    /// </summary>
    public partial class LanguageSettingsView
    {
        public LanguageSettingsView()
        {
            InitializeComponent();
        }
    }
}
