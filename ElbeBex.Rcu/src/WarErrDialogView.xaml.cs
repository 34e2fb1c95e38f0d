namespace ElbeBex.Rcu
{
    /// <summary>
    /// View of <see cref="WarErrDialogViewModel"/>; Caliburn binds its named elements by convention.
    /// </summary>
    public partial class WarErrDialogView
    {
        public WarErrDialogView()
        {
            InitializeComponent();
        }
    }
}
