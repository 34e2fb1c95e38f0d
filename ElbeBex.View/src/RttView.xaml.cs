namespace ElbeBex.View
{
    /// <summary>
    /// Представление для <see cref="RttViewModel"/>.
    /// </summary>
    public partial class RttView
    {
        public RttView()
        {
            InitializeComponent();
        }
    }
}
