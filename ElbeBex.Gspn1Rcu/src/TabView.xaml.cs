/*
 * Code-behind that builds the tab view from its XAML markup.
 */
using System.Windows.Controls;

namespace ElbeBex.Gspn1Rcu
{
    public partial class TabView : UserControl
    {
        public TabView()
        {
            this.InitializeComponent();
        }
    }
}
