/*
 * Code-behind for a Metro window whose only logic shows the clicked hamburger-menu item as the
 * menu's content.
 */
using System.Windows.Controls;
using MahApps.Metro.Controls;
using System.ComponentModel.Composition;

namespace ElbeBex.Diag
{
    /// <summary>
    /// Логика взаимодействия для TileWindow.xaml
    /// </summary>
    public partial class TileWindowView : MetroWindow
    {
        public TileWindowView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The clicked item object itself becomes the content.
        /// </summary>
        private void HamburgerMenu_ItemClick(object sender, ItemClickEventArgs e)
        {
            HamburgerMenu.Content = e.ClickedItem;
        }

    }
}
