namespace ElbeBex.Rcu
{
    /// <summary>
    /// View of <see cref="Dme2RttViewModel"/>; Caliburn binds its named elements by convention.
    /// </summary>
    public partial class Dme2RttView
    {
        public Dme2RttView()
        {
            InitializeComponent();
        }
    }
}
