using System.Windows.Controls;

namespace ElbeBex.DeviceBrowser
{
    /// <summary>
    /// The tiles of the device applications (one per link).
    /// </summary>
    public partial class DeviceAppPanelView : UserControl
    {
        public DeviceAppPanelView()
        {
            InitializeComponent();
        }
    }
}
