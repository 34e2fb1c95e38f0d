namespace ElbeBex.Rcu
{
    /// <summary>
    /// View of <see cref="MarkerRttViewModel"/>; Caliburn binds its named elements by convention.
    /// </summary>
    public partial class MarkerRttView
    {
        public MarkerRttView()
        {
            InitializeComponent();
        }
    }
}
