using System.Windows.Controls;

namespace ElbeBex.Diag
{
    /// <summary>
    /// Interaction logic for ProblemListView.xaml
    /// </summary>
    public partial class ProblemListView : UserControl
    {
        /// <summary>
        /// Shows the problem list; all of its behavior is in the view model.
        /// </summary>
        public ProblemListView()
        {
            InitializeComponent();
        }
    }
}
