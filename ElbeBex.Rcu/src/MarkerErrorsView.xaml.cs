namespace ElbeBex.Rcu
{
    /// <summary>
    /// View of <see cref="MarkerErrorsViewModel"/>; Caliburn binds its named elements by convention.
    /// </summary>
    public partial class MarkerErrorsView
    {
        public MarkerErrorsView()
        {
            InitializeComponent();
        }
    }
}
