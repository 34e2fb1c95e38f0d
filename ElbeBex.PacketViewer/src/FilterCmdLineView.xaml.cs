using System.Windows;
using System.Windows.Controls;

namespace ElbeBex.PacketViewer
{
    /// <summary>
    /// Plain view of FilterCmdLineViewModel; its elements are tied to the model by name.
    /// </summary>
    public partial class FilterCmdLineView : UserControl
    {
        public FilterCmdLineView()
        {
            InitializeComponent();
        }
    }
}
