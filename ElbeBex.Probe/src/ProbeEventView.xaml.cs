using System.Windows.Controls;

namespace ElbeBex.Probe
{
    /// <summary>
    /// Interaction logic for ProbeEventView.xaml
    /// </summary>
    public partial class ProbeEventView : UserControl
    {
        public ProbeEventView()
        {
            InitializeComponent();
        }
    }
}
