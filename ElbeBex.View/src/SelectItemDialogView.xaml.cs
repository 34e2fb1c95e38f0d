namespace ElbeBex.View
{
    /// <summary>
    /// Представление для <see cref="SelectItemDialogViewModel"/>.
    /// </summary>
    public partial class SelectItemDialogView
    {
        public SelectItemDialogView()
        {
            InitializeComponent();
        }
    }
}
