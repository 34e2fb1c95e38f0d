/*
 * User control code-behind whose constructor only loads its XAML-defined layout.
 */
using System.Windows.Controls;

namespace ElbeBex.Rcu
{
    public partial class LocModRttView : UserControl
    {
        public LocModRttView()
        {
            InitializeComponent();
        }
    }
}
