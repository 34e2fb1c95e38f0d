using System.Windows.Controls;

namespace ElbeBex.DeviceBrowser
{
    /// <summary>
    /// One port of the net settings: its state, rates and buttons.
    /// </summary>
    public partial class PortItemView : UserControl
    {
        public PortItemView()
        {
            InitializeComponent();
        }
    }
}
