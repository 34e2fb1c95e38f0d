using System.Windows.Controls;

namespace ElbeBex.Probe
{
    /// <summary>
    /// Логика взаимодействия для ProbeDeviceView.xaml
    /// </summary>
    public partial class ProbeDeviceView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; behaviour lives in ProbeDeviceViewModel.
        /// </summary>
        public ProbeDeviceView()
        {
            InitializeComponent();
        }
    }
}
