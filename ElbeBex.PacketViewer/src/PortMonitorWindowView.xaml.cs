using System.Windows;
using System.Windows.Controls;

namespace ElbeBex.PacketViewer
{
    /// <summary>
    /// Plain view of PortMonitorWindowViewModel; its elements are tied to the model by name.
    /// </summary>
    public partial class PortMonitorWindowView : Window
    {
        public PortMonitorWindowView()
        {
            InitializeComponent();
        }
    }
}
