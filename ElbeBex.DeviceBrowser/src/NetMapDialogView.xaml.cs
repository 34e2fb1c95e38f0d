using System.Windows.Controls;

namespace ElbeBex.DeviceBrowser
{
    /// <summary>
    /// The device picker: the device list with Select and Cancel.
    /// </summary>
    public partial class NetMapDialogView : UserControl
    {
        public NetMapDialogView()
        {
            InitializeComponent();
        }
    }
}
