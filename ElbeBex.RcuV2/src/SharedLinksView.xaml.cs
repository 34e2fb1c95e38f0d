/*
 * Code-behind of a XAML user control; the constructor just loads its markup.
 */
using System.Windows.Controls;

namespace ElbeBex.RcuV2
{
    public partial class SharedLinksView : UserControl
    {
        public SharedLinksView()
        {
            InitializeComponent();
        }
    }
}
