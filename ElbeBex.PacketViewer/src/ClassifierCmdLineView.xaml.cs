using System.Windows;
using System.Windows.Controls;

namespace ElbeBex.PacketViewer
{
    /// <summary>
    /// Plain view of ClassifierCmdLineViewModel; its elements are tied to the model by name.
    /// </summary>
    public partial class ClassifierCmdLineView : UserControl
    {
        public ClassifierCmdLineView()
        {
            InitializeComponent();
        }
    }
}
