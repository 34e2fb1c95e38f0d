using System.Windows.Controls;

namespace ElbeBex.Mds.ManualMode
{
    /// <summary> Interaction logic for ServiceabilityView.xaml </summary>
    public partial class ServiceabilityView : UserControl
    {
        /// <summary>
        /// View for the eight-bit serviceability panel; the layout lives in the XAML part.
        /// </summary>
        public ServiceabilityView()
        {
            InitializeComponent();
        }
    }
}
