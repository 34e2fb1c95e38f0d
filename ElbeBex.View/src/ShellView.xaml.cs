namespace ElbeBex.View
{
    /// <summary>
    /// Главное окно приложения.
    /// </summary>
    public partial class ShellView
    {
        public ShellView()
        {
            InitializeComponent();
        }
    }
}
