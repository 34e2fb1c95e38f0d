using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ElbeBex.Diag {
    public partial class TileGridRadialContainer {
        /// <summary>
        /// Sizes the canvas from the rendered tiles once loading finishes; the tiles must already
        /// be measured for ActualWidth and ActualHeight to be non-zero.
        /// </summary>
        public TileGridRadialContainer() {
            InitializeComponent();

            Loaded += TileView_Loaded;
        }

        /// <summary>
        /// Depth-first search of the visual tree that returns the first element of type T whose
        /// Name matches childName, or the first T of any name when childName is null or empty.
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
                // A child that is not a T is still searched below, so a matching element nested
                // inside another control is found.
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
            // Returns without sizing when the DataContext is not a TileViewModel, which leaves the
            // canvas at its default size.
            if (!(DataContext is TileViewModel dx)) return;

            var g = FindChild<Grid>(Root, "TileGrid");
            if (g == null || g.Children.Count == 0) return;

            // Max throws on an empty sequence, so the grid must hold at least one tile here; the
            // cast also throws if a child is not a ContentPresenter.
            var maxWidth = g.Children.Cast<ContentPresenter>().Select(a => a.ActualWidth).Max();
            // The larger of the widest and tallest tile is used for both axes, so every cell is
            // square. For example, tiles of 40 by 30 give 40 and a 10 by 5 grid gives an 400 by
            // 200 canvas.
            var maxHeight = Math.Max(g.Children.Cast<ContentPresenter>().Select(a => a.ActualHeight).Max(), maxWidth);
            Canvas.Width = dx.GridW * maxHeight;
            Canvas.Height = dx.GridH * maxHeight;

            // Setting the position to half the canvas size puts the items' top-left corner at the
            // centre of the canvas.
            Canvas.SetLeft(ItemsControl, Canvas.Width / 2);
            Canvas.SetTop(ItemsControl, Canvas.Height / 2);
        }
    }
}
