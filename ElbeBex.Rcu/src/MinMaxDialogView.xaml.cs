namespace ElbeBex.Rcu
{
    /// <summary>
    /// View of <see cref="MinMaxDialogViewModel"/>; Caliburn binds its named elements by convention.
    /// </summary>
    public partial class MinMaxDialogView
    {
        public MinMaxDialogView()
        {
            InitializeComponent();
        }
    }
}
