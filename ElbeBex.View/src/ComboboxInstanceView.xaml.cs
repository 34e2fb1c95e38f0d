namespace ElbeBex.View
{
    /// <summary>
    /// Представление для <see cref="ComboboxInstanceViewModel"/>.
    /// </summary>
    public partial class ComboboxInstanceView
    {
        public ComboboxInstanceView()
        {
            InitializeComponent();
        }
    }
}
