/*
 * Code-behind for the table user control; all it does is load the layout defined in XAML.
 */
using System.Windows.Controls;

namespace ElbeBex.Mds
{
    public partial class TableView : UserControl
    {
        public TableView()
        {
            InitializeComponent();
        }
    }
}
