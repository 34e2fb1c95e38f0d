using System.Windows.Controls;

namespace ElbeBex.DmRcu
{
    /// <summary>The trace filter's global action: a service, then its action.</summary>
    public partial class GlobalActionsView : UserControl
    {
        public GlobalActionsView()
        {
            InitializeComponent();
        }
    }
}
