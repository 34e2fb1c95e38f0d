using System.Windows.Controls;

namespace ElbeBex.Diag
{
    /// <summary>
    /// Diagnostic history journal; the view model exports the rows of its DataGrid.
    /// </summary>
    public partial class DiagnosticHistoryView : UserControl
    {
        public DiagnosticHistoryView()
        {
            InitializeComponent();
        }
    }
}
