/*
 * Code-behind that only loads the control's XAML-defined layout.
 */
using System.Windows.Controls;

namespace ElbeBex.Diag
{
    public partial class ProblemHistoryView : UserControl
    {
        public ProblemHistoryView()
        {
            InitializeComponent();
        }
    }
}
