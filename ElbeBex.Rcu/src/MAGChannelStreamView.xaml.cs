namespace ElbeBex.Rcu
{
    /// <summary>
    /// View of <see cref="MAGChannelStreamViewModel"/>; Caliburn binds its named elements by convention.
    /// </summary>
    public partial class MAGChannelStreamView
    {
        public MAGChannelStreamView()
        {
            InitializeComponent();
        }
    }
}
