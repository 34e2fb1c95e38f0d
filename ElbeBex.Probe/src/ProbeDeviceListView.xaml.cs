using System.Windows.Controls;

namespace ElbeBex.Probe
{
    /// <summary>
    /// Логика взаимодействия для ProbeDeviceListView.xaml
    /// </summary>
    public partial class ProbeDeviceListView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; behaviour lives in ProbeDeviceListViewModel.
        /// </summary>
        public ProbeDeviceListView()
        {
            InitializeComponent();
        }
    }
}
