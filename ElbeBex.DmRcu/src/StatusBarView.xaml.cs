using System.Windows.Controls;

namespace ElbeBex.DmRcu
{
    /// <summary>The status bar: the state icon and the last message.</summary>
    public partial class StatusBarView : UserControl
    {
        public StatusBarView()
        {
            InitializeComponent();
        }
    }
}
