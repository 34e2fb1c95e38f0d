namespace ElbeBex.View
{
    /// <summary>
    /// Представление для <see cref="LimitValueViewModel"/>.
    /// </summary>
    public partial class LimitValueView
    {
        public LimitValueView()
        {
            InitializeComponent();
        }
    }
}
