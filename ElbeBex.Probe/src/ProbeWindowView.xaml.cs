/*
 * Window code-behind: clicking a hamburger menu item shows that item as the menu's content.
 */
using MahApps.Metro.Controls;

namespace ElbeBex.Probe
{
    public partial class ProbeWindowView : MetroWindow
    {
        private void HamburgerMenu_ItemClick(object sender, ItemClickEventArgs e) => HamburgerMenu.Content = e.ClickedItem;

        public ProbeWindowView()
        { InitializeComponent(); }
    }
}
