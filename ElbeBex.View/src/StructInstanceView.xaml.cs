namespace ElbeBex.View
{
    /// <summary>
    /// Представление для <see cref="StructInstanceViewModel"/>.
    /// </summary>
    public partial class StructInstanceView
    {
        public StructInstanceView()
        {
            InitializeComponent();
        }
    }
}
