using System.Windows.Controls;

namespace ElbeBex.DmRcu
{
    /// <summary>History, trace and exports as tabs.</summary>
    public partial class BottomTabPanelView : UserControl
    {
        public BottomTabPanelView()
        {
            InitializeComponent();
        }
    }
}
