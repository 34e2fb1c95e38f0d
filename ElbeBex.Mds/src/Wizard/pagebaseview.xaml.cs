using System.Windows.Controls;

namespace ElbeBex.Mds.Wizard
{
    /// <summary>
    /// Interaction logic for PageBaseView.xaml
    /// </summary>
    public partial class PageBaseView : UserControl
    {
        /// <summary>
        /// View for PageBaseViewModel; its ContentControl named Info binds by convention to the
        /// Info property.
        /// </summary>
        public PageBaseView()
        {
            InitializeComponent();
        }
    }
}
