/*
 * Code-behind that builds the grouped list's view from its XAML markup.
 */
using System.Windows.Controls;

namespace ElbeBex.Gspn1Rcu
{
    public partial class GroupedListView : UserControl
    {
        public GroupedListView()
        {
            this.InitializeComponent();
        }
    }
}
