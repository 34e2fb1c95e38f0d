namespace ElbeBex.View
{
    /// <summary>
    /// Представление для <see cref="SettingsWindowViewModel"/>.
    /// </summary>
    public partial class SettingsWindowView
    {
        public SettingsWindowView()
        {
            InitializeComponent();
        }
    }
}
