namespace ElbeBex.Mds
{
    public partial class SwitchButtonView
    {
        public SwitchButtonView()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// View of a RefreshSwitchButtonViewModel: the caption and its refresh button, as a SwitchButtonView.
    /// </summary>
    public class RefreshSwitchButtonView : SwitchButtonView
    {
    }
}
