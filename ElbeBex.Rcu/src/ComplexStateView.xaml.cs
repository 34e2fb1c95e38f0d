namespace ElbeBex.Rcu
{
    /// <summary>
    /// View of <see cref="ComplexStateViewModel"/>; Caliburn binds its named elements by convention.
    /// </summary>
    public partial class ComplexStateView
    {
        public ComplexStateView()
        {
            InitializeComponent();
        }
    }
}
