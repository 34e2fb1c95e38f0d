namespace ElbeBex.Rcu
{
    /// <summary>
    /// View of <see cref="FfmWindowViewModel"/>; Caliburn binds its named elements by convention.
    /// </summary>
    public partial class FfmWindowView : MahApps.Metro.Controls.MetroWindow
    {
        public FfmWindowView()
        {
            InitializeComponent();
        }
    }
}
