namespace ElbeBex.Rcu
{
    /// <summary>
    /// View of <see cref="VorRttCommonViewModel"/>; Caliburn binds its named elements by convention.
    /// </summary>
    public partial class VorRttCommonView
    {
        public VorRttCommonView()
        {
            InitializeComponent();
        }
    }
}
