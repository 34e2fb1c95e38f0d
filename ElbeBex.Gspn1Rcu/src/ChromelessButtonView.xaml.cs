/*
 * Code-behind that builds the chromeless button's view from its XAML markup.
 */
using System.Windows.Controls;

namespace ElbeBex.Gspn1Rcu
{
    public partial class ChromelessButtonView : UserControl
    {
        public ChromelessButtonView()
        {
            this.InitializeComponent();
        }
    }
}
