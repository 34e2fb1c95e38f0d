using System.Windows.Controls;

namespace ElbeBex.IndicationPanel
{
    /// <summary>
    /// The list of indication panels (IndicationPanelListViewModel); each row shows its panel's
    /// IndicationPanelView.
    /// </summary>
    public partial class IndicationPanelListView : UserControl
    {
        public IndicationPanelListView()
        {
            InitializeComponent();
        }
    }
}
