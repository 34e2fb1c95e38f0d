namespace ElbeBex.View
{
    /// <summary>
    /// Представление для <see cref="MessageBoxViewModel"/>.
    /// </summary>
    public partial class MessageBoxView
    {
        public MessageBoxView()
        {
            InitializeComponent();
        }
    }
}
