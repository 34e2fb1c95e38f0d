using System.Windows.Controls;

namespace ElbeBex.DeviceBrowser
{
    /// <summary>
    /// The details of the selected device: its title and the info panels.
    /// </summary>
    public partial class DeviceInfoView : UserControl
    {
        public DeviceInfoView()
        {
            InitializeComponent();
        }
    }
}
