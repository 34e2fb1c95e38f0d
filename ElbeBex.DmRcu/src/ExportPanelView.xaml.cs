using System.Windows.Controls;

namespace ElbeBex.DmRcu
{
    /// <summary>The IP exports of the DMS.</summary>
    public partial class ExportPanelView : UserControl
    {
        public ExportPanelView()
        {
            InitializeComponent();
        }
    }
}
