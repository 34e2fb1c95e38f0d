using System.Windows.Controls;

namespace ElbeBex.DmRcu
{
    /// <summary>A titled box of rows (GroupBoxViewModel); the base of the value-with-state views.</summary>
    public partial class GroupBoxView : UserControl
    {
        public GroupBoxView()
        {
            InitializeComponent();
        }
    }
}
