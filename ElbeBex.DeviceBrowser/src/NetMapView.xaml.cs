using System.Windows.Controls;

namespace ElbeBex.DeviceBrowser
{
    /// <summary>
    /// The shell content: the current device list and the details of the selected device.
    /// </summary>
    public partial class NetMapView : UserControl
    {
        public NetMapView()
        {
            InitializeComponent();
        }
    }
}
