namespace ElbeBex.View
{
    /// <summary>
    /// Представление для <see cref="StateValueCollectionViewModel"/>.
    /// </summary>
    public partial class StateValueCollectionView
    {
        public StateValueCollectionView()
        {
            InitializeComponent();
        }
    }
}
