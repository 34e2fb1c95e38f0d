namespace ElbeBex.View
{
    /// <summary>
    /// Представление для <see cref="AboutBoxViewModel"/>.
    /// </summary>
    public partial class AboutBoxView
    {
        public AboutBoxView()
        {
            InitializeComponent();
        }
    }
}
