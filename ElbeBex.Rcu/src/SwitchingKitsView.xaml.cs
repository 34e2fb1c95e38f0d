/*
 * User control code-behind for switching kits; its constructor only loads the XAML layout.
 */
namespace ElbeBex.Rcu
{
    using System.Windows;
    using System.Windows.Controls;

    public partial class SwitchingKitsView : UserControl
    {
        public SwitchingKitsView()
        {
            InitializeComponent();
        }
    }
}
