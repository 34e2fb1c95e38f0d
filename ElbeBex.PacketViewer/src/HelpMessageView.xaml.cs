using System.Windows;
using System.Windows.Controls;

namespace ElbeBex.PacketViewer
{
    /// <summary>
    /// Plain view of HelpMessageViewModel; its elements are tied to the model by name.
    /// </summary>
    public partial class HelpMessageView : Window
    {
        public HelpMessageView()
        {
            InitializeComponent();
        }
    }
}
