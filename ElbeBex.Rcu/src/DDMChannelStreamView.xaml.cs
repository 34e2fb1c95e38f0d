namespace ElbeBex.Rcu
{
    /// <summary>
    /// View of <see cref="DDMChannelStreamViewModel"/>; Caliburn binds its named elements by convention.
    /// </summary>
    public partial class DDMChannelStreamView
    {
        public DDMChannelStreamView()
        {
            InitializeComponent();
        }
    }
}
