namespace ElbeBex.Rcu
{
    /// <summary>
    /// View of <see cref="PowerSupplyViewModel"/>; Caliburn binds its named elements by convention.
    /// </summary>
    public partial class PowerSupplyView
    {
        public PowerSupplyView()
        {
            InitializeComponent();
        }
    }
}
