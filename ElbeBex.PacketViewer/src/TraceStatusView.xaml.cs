using System.Windows;
using System.Windows.Controls;

namespace ElbeBex.PacketViewer
{
    /// <summary>
    /// Plain view of TraceStatusViewModel; its elements are tied to the model by name.
    /// </summary>
    public partial class TraceStatusView : UserControl
    {
        public TraceStatusView()
        {
            InitializeComponent();
        }
    }
}
