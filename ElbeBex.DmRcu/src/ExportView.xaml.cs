using System.Windows.Controls;

namespace ElbeBex.DmRcu
{
    /// <summary>One IP export: its title, state and the groups it sends.</summary>
    public partial class ExportView : UserControl
    {
        public ExportView()
        {
            InitializeComponent();
        }
    }
}
