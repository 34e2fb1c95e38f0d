namespace ElbeBex.Rcu
{
    /// <summary>
    /// View of <see cref="MarkerPowerSupplyViewModel"/>; Caliburn binds its named elements by convention.
    /// </summary>
    public partial class MarkerPowerSupplyView
    {
        public MarkerPowerSupplyView()
        {
            InitializeComponent();
        }
    }
}
