/*
 * Code-behind for the hamburger menu window: after the XAML is loaded, clicking a menu item puts
 * that clicked item itself into the menu's content area.
 */
using System.Windows.Controls;
using MahApps.Metro.Controls;

namespace ElbeBex.Mds
{
    /// <summary>
    ///     Логика взаимодействия для HamburgerWindowView.xaml
    /// </summary>
    public partial class HamburgerWindowView 
    {
        public HamburgerWindowView()
        {
            InitializeComponent();
        }

        private void HamburgerMenu_ItemClick(object sender, ItemClickEventArgs e)
        {
            HamburgerMenu.Content = e.ClickedItem;
        }
    }
}
