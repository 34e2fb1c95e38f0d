namespace ElbeBex.Rcu
{
    /// <summary>
    /// View of <see cref="MarkerConfigViewModel"/>; Caliburn binds its named elements by convention.
    /// </summary>
    public partial class MarkerConfigView
    {
        public MarkerConfigView()
        {
            InitializeComponent();
        }
    }
}
