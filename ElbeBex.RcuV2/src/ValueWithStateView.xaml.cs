/*
 * Code-behind of a XAML user control; construction only loads its markup.
 */
using System.Windows.Controls;

namespace ElbeBex.RcuV2
{
    public partial class ValueWithStateView : UserControl
    {
        public ValueWithStateView()
        {
            InitializeComponent();
        }
    }
}
