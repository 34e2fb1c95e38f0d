using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ElbeBex.Diag {
    public partial class TileGridContainer {
        /// <summary>
        /// Adds star-sized rows and columns to the items-panel grid once it has loaded, so every
        /// tile cell gets the same share of the space.
        /// </summary>
        public TileGridContainer() {
            InitializeComponent();

            Loaded += TileView_Loaded;
        }

        /// <summary>
        /// Depth-first search of the visual tree that returns the first T named childName, or the
        /// first T of any name when childName is empty.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent, string childName)
            where T : DependencyObject {
            // Confirm parent and childName are valid. 
            if (parent == null) return null;

            T foundChild = null;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++) {
                var child = VisualTreeHelper.GetChild(parent, i);
                // If the child is not of the request child type child
                var childType = child as T;
                // A child that is not a T is still searched, so a match nested deeper in the tree
                // is found.
                if (childType == null) {
                    // recursively drill down the tree
                    foundChild = FindChild<T>(child, childName);

                    // If the child is found, break so we do not overwrite the found child. 
                    if (foundChild == null) continue;
                    break;
                } else if (!string.IsNullOrEmpty(childName)) {
                    var frameworkElement = child as FrameworkElement;
                    // If the child's name is set for search
                    if (frameworkElement == null || frameworkElement.Name != childName) continue;
                    // if the child's name is of the request name
                    foundChild = (T)child;
                    break;
                } else {
                    // child element found.
                    foundChild = (T)child;
                    break;
                }
            }

            return foundChild;
        }

        private void TileView_Loaded(object sender, RoutedEventArgs e) {
            // Returns without changes when the DataContext is not a TileViewModel.
            if (!(DataContext is TileViewModel dx)) return;

            var grid = FindChild<Grid>(Root, "TileGrid");

            // With a null grid the lifted comparison is false and nothing is added. When the count
            // is below GridW, a full GridW columns are added on top of any existing ones, not only
            // the missing ones.
            if (grid?.ColumnDefinitions.Count < dx.GridW) {
                for (var i = 0; i < dx.GridW; i++) {
                    grid.ColumnDefinitions.Add(new ColumnDefinition() {Width = new GridLength(1, GridUnitType.Star)});
                }
            }

            // Same rule for rows: GridH rows are added whenever the current count is below GridH.
            if (grid?.RowDefinitions.Count < dx.GridH) {
                for (var i = 0; i < dx.GridH; i++) {
                    grid.RowDefinitions.Add(new RowDefinition() {Height = new GridLength(1, GridUnitType.Star)});
                }
            }
        }
    }
}
