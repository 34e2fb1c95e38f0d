namespace ElbeBex.View
{
    /// <summary>
    /// Представление для <see cref="SimpleDigitViewModel"/>.
    /// </summary>
    public partial class SimpleDigitView
    {
        public SimpleDigitView()
        {
            InitializeComponent();
        }
    }
}
