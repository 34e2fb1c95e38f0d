using System.Windows.Controls;

namespace ElbeBex.Diag
{
    /// <summary>
    /// Interaction logic for PorblemListView.xaml
    /// </summary>
    public partial class PorblemListView : UserControl
    {
        /// <summary>
        /// Shows the problem list; all of its behavior is in the view model.
        /// </summary>
        public PorblemListView()
        {
            InitializeComponent();
        }
    }
}
