namespace ElbeBex.Rcu
{
    /// <summary>
    /// View of <see cref="KitStatViewModel"/>; Caliburn binds its named elements by convention.
    /// </summary>
    public partial class KitStatView
    {
        public KitStatView()
        {
            InitializeComponent();
        }
    }
}
