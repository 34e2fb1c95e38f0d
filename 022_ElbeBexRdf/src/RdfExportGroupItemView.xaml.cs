using System.Windows.Controls;

namespace ElbeBex.Rdf
{
    public partial class RdfExportGroupItemView : UserControl
    {
        public RdfExportGroupItemView()
        {
            InitializeComponent();
        }
    }
}
