namespace ElbeBex.Rcu
{
    /// <summary>
    /// View of <see cref="FfmRttViewModel"/>; Caliburn binds its named elements by convention.
    /// </summary>
    public partial class FfmRttView
    {
        public FfmRttView()
        {
            InitializeComponent();
        }
    }
}
