namespace ElbeBex.View
{
    /// <summary>
    /// Представление для <see cref="ArrayInstanceViewModel"/>.
    /// </summary>
    public partial class ArrayInstanceView
    {
        public ArrayInstanceView()
        {
            InitializeComponent();
        }
    }
}
