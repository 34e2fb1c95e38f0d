using System.Windows.Controls;

namespace ElbeBex.DmRcu
{
    /// <summary>The view of ProblemHistoryViewModel; its DataGrid is what Export writes.</summary>
    public partial class ProblemHistoryView : UserControl
    {
        public ProblemHistoryView()
        {
            InitializeComponent();
        }
    }
}
