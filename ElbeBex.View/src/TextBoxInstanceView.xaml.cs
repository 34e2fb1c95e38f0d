namespace ElbeBex.View
{
    /// <summary>
    /// Представление для <see cref="TextBoxInstanceViewModel"/>.
    /// </summary>
    public partial class TextBoxInstanceView
    {
        public TextBoxInstanceView()
        {
            InitializeComponent();
        }
    }
}
