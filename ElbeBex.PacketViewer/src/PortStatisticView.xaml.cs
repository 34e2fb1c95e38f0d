using System.Windows;
using System.Windows.Controls;

namespace ElbeBex.PacketViewer
{
    /// <summary>
    /// Plain view of PortStatisticViewModel; its elements are tied to the model by name.
    /// </summary>
    public partial class PortStatisticView : UserControl
    {
        public PortStatisticView()
        {
            InitializeComponent();
        }
    }
}
