using System.Windows.Controls;

namespace ElbeBex.DmRcu
{
    /// <summary>The view of TraceViewModel; its DataGrid is what Export writes.</summary>
    public partial class TraceView : UserControl
    {
        public TraceView()
        {
            InitializeComponent();
        }
    }
}
