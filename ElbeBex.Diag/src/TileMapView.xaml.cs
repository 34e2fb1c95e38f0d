/*
 * Lets the user pan the map by dragging with the left button and zoom with the wheel. Pressing
 * records the pointer position and scroll offsets and captures the mouse. Moves while captured
 * scroll by the distance from that start point, and release ends the drag. Each wheel notch scales
 * the transform and shifts the offsets so the point under the cursor stays in place.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ElbeBex.Diag {
    public partial class TileMapView {
        public TileMapView() {
            InitializeComponent();
        }

        /// <summary>
        /// Zoom step per wheel notch; out uses 1/1.1, so one notch in and one out restore the
        /// scale.
        /// </summary>
        private double ScalingFactor = 1.1;
        private Point _scrollMousePoint;
        private double _hOffX;
        private double _hOffY;

        void scrollViewer_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            _scrollMousePoint = e.GetPosition(ScrollViewer);
            _hOffX = ScrollViewer.HorizontalOffset;
            _hOffY = ScrollViewer.VerticalOffset;
            // Capture keeps move events arriving even when the pointer leaves the viewer mid-drag.
            ScrollViewer.CaptureMouse();
        }

        void scrollViewer_PreviewMouseMove(object sender, MouseEventArgs e) {
            if (!ScrollViewer.IsMouseCaptured) return;

            Point point = e.GetPosition(ScrollViewer);

            // Example: a press at X=100 with offset 50, then a move to X=70, gives 50+30=80, so
            // the content follows the pointer.
            double targetX = _hOffX + (_scrollMousePoint.X - point.X);
            double targetY = _hOffY + (_scrollMousePoint.Y - point.Y);

            ScrollViewer.ScrollToHorizontalOffset(targetX);
            ScrollViewer.ScrollToVerticalOffset(targetY);
        }

        void scrollViewer_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            ScrollViewer.ReleaseMouseCapture();
        }

        void scrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e) {
            System.Windows.Point pos = e.GetPosition(ScrollViewer);

            // Marked handled so the ScrollViewer does not also scroll on the wheel.
            e.Handled = true;
            double zoomFactor = e.Delta > 0 ? ScalingFactor : 1 / ScalingFactor;
            ScaleTransform.ScaleX *= zoomFactor;
            ScaleTransform.ScaleY *= zoomFactor;

            // New offset = (old + pos) * f - pos. Example: offset 100, pos 50, f 1.1 gives
            // 110+5=115 = 150*1.1-50.
            ScrollViewer.ScrollToHorizontalOffset(ScrollViewer.HorizontalOffset * zoomFactor + pos.X * (zoomFactor - 1));
            ScrollViewer.ScrollToVerticalOffset(ScrollViewer.VerticalOffset * zoomFactor + pos.Y * (zoomFactor - 1));
        }
    }
}
