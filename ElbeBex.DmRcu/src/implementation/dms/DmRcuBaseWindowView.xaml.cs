/*
 * Window code-behind that shows the clicked hamburger menu item as the menu content.
 */
using MahApps.Metro.Controls;

namespace ElbeBex.DmRcu
{
    public partial class DmRcuBaseWindowView
    {
		public DmRcuBaseWindowView()
		{
			InitializeComponent();
		}

		private void HamburgerMenu_ItemClick(object sender, ItemClickEventArgs e)
		{
			HamburgerMenu.Content = e.ClickedItem;
		} 
	}
}
