namespace ElbeBex.View
{
    /// <summary>
    /// Представление для <see cref="StringStateViewModel"/>.
    /// </summary>
    public partial class StringStateView
    {
        public StringStateView()
        {
            InitializeComponent();
        }
    }
}
