namespace ElbeBex.View
{
    /// <summary>
    /// Представление для <see cref="GroupViewModel"/>.
    /// </summary>
    public partial class GroupView
    {
        public GroupView()
        {
            InitializeComponent();
        }
    }
}
