namespace ElbeBex.View
{
    /// <summary>
    /// Представление для <see cref="RttStreamViewModel"/>.
    /// </summary>
    public partial class RttStreamView
    {
        public RttStreamView()
        {
            InitializeComponent();
        }
    }
}
