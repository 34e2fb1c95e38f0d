using System.Windows.Controls;

namespace ElbeBex.IndicationPanel
{
    /// <summary>
    /// Interaction logic for IndicationPanelView.xaml
    /// </summary>
    public partial class IndicationPanelView : UserControl
    {
        /// <summary>
        /// The view is bound by Caliburn.Micro naming conventions, such as the x:Name of Test and
        /// SelectDevice1.
        /// </summary>
        public IndicationPanelView()
        {
            InitializeComponent();
        }
    }
}
