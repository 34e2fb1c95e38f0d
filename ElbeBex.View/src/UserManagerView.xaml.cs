namespace ElbeBex.View
{
    /// <summary>
    /// Представление для <see cref="UserManagerViewModel"/>.
    /// </summary>
    public partial class UserManagerView
    {
        public UserManagerView()
        {
            InitializeComponent();
        }
    }
}
