namespace ElbeBex.View
{
    /// <summary>
    /// Представление для <see cref="ConfigWindowViewModel"/>.
    /// </summary>
    public partial class ConfigWindowView
    {
        public ConfigWindowView()
        {
            InitializeComponent();
        }
    }
}
