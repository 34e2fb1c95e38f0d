namespace ElbeBex.View
{
    /// <summary>
    /// Представление для <see cref="WarningMessageViewModel"/>.
    /// </summary>
    public partial class WarningMessageView
    {
        public WarningMessageView()
        {
            InitializeComponent();
        }
    }
}
