namespace ElbeBex.Rcu
{
    /// <summary>
    /// View of <see cref="EnvironmentViewModel"/>; Caliburn binds its named elements by convention.
    /// </summary>
    public partial class EnvironmentView
    {
        public EnvironmentView()
        {
            InitializeComponent();
        }
    }
}
