/*
 * Keeps a ScrollViewer pinned to the bottom while content grows, but only if it was already at the
 * bottom. It scrolls to the end on creation, and Dispose detaches the handler.
 */
using System;
using System.CodeDom;
using System.Windows;
using System.Windows.Controls;

namespace ElbeBex.Mds
{
    public class ScrollViewerAutoScrollToEndHandler : DependencyObject, IDisposable
    {
        private readonly ScrollViewer m_scrollViewer;
        private bool m_doScroll;

        public ScrollViewerAutoScrollToEndHandler(ScrollViewer scrollViewer)
        {
            if (scrollViewer == null) throw new ArgumentNullException(nameof(scrollViewer));
            m_scrollViewer = scrollViewer;
            m_scrollViewer.ScrollToEnd();
            m_scrollViewer.ScrollChanged += ScrollChanged;
        }

        private void ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // A scroll without content growth records whether the view now sits at the bottom.
            if (e.ExtentHeightChange == 0)
            {
                m_doScroll = m_scrollViewer.VerticalOffset == (m_scrollViewer.ScrollableHeight);
            }
            // When content grows and the view was at the bottom, it jumps to the new end.
            if (m_doScroll && e.ExtentHeightChange != 0)
            {
                m_scrollViewer.ScrollToVerticalOffset(m_scrollViewer.ExtentHeight);
            }
        }

        public void Dispose()
        {
            m_scrollViewer.ScrollChanged -= ScrollChanged;
        }
    }
}
