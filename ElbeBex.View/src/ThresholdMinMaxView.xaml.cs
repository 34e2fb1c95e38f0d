namespace ElbeBex.View
{
    /// <summary>
    /// Представление для <see cref="ThresholdMinMaxViewModel"/>.
    /// </summary>
    public partial class ThresholdMinMaxView
    {
        public ThresholdMinMaxView()
        {
            InitializeComponent();
        }
    }
}
