namespace ElbeBex.View
{
    /// <summary>
    /// Представление для <see cref="EditLimitDialogViewModel"/>.
    /// </summary>
    public partial class EditLimitDialogView
    {
        public EditLimitDialogView()
        {
            InitializeComponent();
        }
    }
}
