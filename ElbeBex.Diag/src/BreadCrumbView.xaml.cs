using System.Windows.Controls;

namespace ElbeBex.Diag
{
    /// <summary>
    /// Plain view of BreadCrumbViewModel.
    /// </summary>
    public partial class BreadCrumbView : UserControl
    {
        public BreadCrumbView()
        {
            InitializeComponent();
        }
    }
}
