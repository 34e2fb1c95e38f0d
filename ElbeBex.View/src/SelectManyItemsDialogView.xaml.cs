namespace ElbeBex.View
{
    /// <summary>
    /// Представление для <see cref="SelectManyItemsDialogViewModel"/>.
    /// </summary>
    public partial class SelectManyItemsDialogView
    {
        public SelectManyItemsDialogView()
        {
            InitializeComponent();
        }
    }
}
