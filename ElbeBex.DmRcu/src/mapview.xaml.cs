/*
 * Code-behind for the map view; the constructor loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElbeBex.DmRcu
{
    public partial class MapView : UserControl
    {
        public MapView()
        {
            InitializeComponent();
        }
    }
}
