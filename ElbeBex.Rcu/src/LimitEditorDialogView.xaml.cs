namespace ElbeBex.Rcu
{
    /// <summary>
    /// View of <see cref="LimitEditorDialogViewModel"/>; Caliburn binds its named elements by convention.
    /// </summary>
    public partial class LimitEditorDialogView
    {
        public LimitEditorDialogView()
        {
            InitializeComponent();
        }
    }
}
