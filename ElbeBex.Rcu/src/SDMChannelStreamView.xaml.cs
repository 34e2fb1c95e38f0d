namespace ElbeBex.Rcu
{
    /// <summary>
    /// View of <see cref="SDMChannelStreamViewModel"/>; Caliburn binds its named elements by convention.
    /// </summary>
    public partial class SDMChannelStreamView
    {
        public SDMChannelStreamView()
        {
            InitializeComponent();
        }
    }
}
