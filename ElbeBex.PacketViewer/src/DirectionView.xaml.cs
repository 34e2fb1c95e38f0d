using System.Windows;
using System.Windows.Controls;

namespace ElbeBex.PacketViewer
{
    /// <summary>
    /// Plain view of DirectionViewModel; its elements are tied to the model by name.
    /// </summary>
    public partial class DirectionView : UserControl
    {
        public DirectionView()
        {
            InitializeComponent();
        }
    }
}
