namespace ElbeBex.View
{
    /// <summary>
    /// Представление для <see cref="LoginDialogViewModel"/>.
    /// </summary>
    public partial class LoginDialogView
    {
        public LoginDialogView()
        {
            InitializeComponent();
        }
    }
}
