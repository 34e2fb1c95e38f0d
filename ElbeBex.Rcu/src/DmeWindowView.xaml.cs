namespace ElbeBex.Rcu
{
    /// <summary>
    /// View of <see cref="DmeWindowViewModel"/>; Caliburn binds its named elements by convention.
    /// </summary>
    public partial class DmeWindowView : MahApps.Metro.Controls.MetroWindow
    {
        public DmeWindowView()
        {
            InitializeComponent();
        }
    }
}
