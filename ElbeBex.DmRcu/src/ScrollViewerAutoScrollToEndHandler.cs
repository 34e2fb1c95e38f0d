using System;
using System.Windows;
using System.Windows.Controls;

namespace ElbeBex.DmRcu
{
    /// <summary>
    ///     Автопрокрутка до конца, если пользователь работает с нижним ползунком.
    ///     Если пользователь отводит ползунок вверх, то автопрокрутка отключается.
    ///     Как только вернет до конца - включится обратно.
    /// </summary>
    public class ScrollViewerAutoScrollToEndHandler : DependencyObject, IDisposable
    {
        private readonly ScrollViewer m_scrollViewer;
        private bool m_doScroll;

        public ScrollViewerAutoScrollToEndHandler(ScrollViewer scrollViewer)
        {
            if (scrollViewer == null)
                throw new ArgumentNullException("scrollViewer");

            m_scrollViewer = scrollViewer;
            // m_doScroll starts false and is turned on only by a later event with no extent
            // change.
            m_scrollViewer.ScrollToEnd();
            m_scrollViewer.ScrollChanged += ScrollChanged;
        }

        private void ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // No extent change means the viewport moved without new content, so auto-scroll
            // follows only when the offset sits exactly at the bottom.
            if (e.ExtentHeightChange == 0)
            {
                m_doScroll = m_scrollViewer.VerticalOffset == m_scrollViewer.ScrollableHeight;
            }

            // Content grew while following, so jump to the new end.
            if (m_doScroll && e.ExtentHeightChange != 0)
            {
                m_scrollViewer.ScrollToVerticalOffset(m_scrollViewer.ExtentHeight);
            }
        }

        public void Dispose()
        {
            // Unsubscribing stops the viewer from keeping this handler alive.
            m_scrollViewer.ScrollChanged -= ScrollChanged;
        }
    }
}
