namespace ElbeBex.Rcu
{
    /// <summary>
    /// View of <see cref="OperationTimeViewModel"/>; Caliburn binds its named elements by convention.
    /// </summary>
    public partial class OperationTimeView
    {
        public OperationTimeView()
        {
            InitializeComponent();
        }
    }
}
