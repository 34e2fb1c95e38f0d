namespace ElbeBex.View
{
    /// <summary>
    /// Представление для <see cref="StateValueViewModel"/>.
    /// </summary>
    public partial class StateValueView
    {
        public StateValueView()
        {
            InitializeComponent();
        }
    }
}
