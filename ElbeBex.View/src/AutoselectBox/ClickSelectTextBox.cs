/*
 * A TextBox that selects all its text when it gets keyboard focus or is double-clicked. A click on
 * an unfocused box only focuses it, so the selection is not collapsed. Every handler is added with
 * handledEventsToo set, so it still runs when inner template parts have already marked the event
 * handled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ElbeBex.View.AutoselectBox
{
    public class ClickSelectTextBox : TextBox
    {
        public ClickSelectTextBox()
        {
            AddHandler(PreviewMouseLeftButtonDownEvent,
                       new MouseButtonEventHandler(SelectivelyIgnoreMouseButton), true);

            AddHandler(GotKeyboardFocusEvent, new RoutedEventHandler(SelectAllText), true);

            AddHandler(MouseDoubleClickEvent, new RoutedEventHandler(SelectAllText), true);

            AddHandler(KeyDownEvent, new KeyEventHandler(OnKeyDownEvent), true);
        }

        /// <summary>
        /// Walks up the visual tree from the clicked element to the nearest TextBox. If that box
        /// lacks focus, Focus raises GotKeyboardFocus, which selects all, and marking the click
        /// handled stops it from then placing the caret and clearing the selection.
        /// </summary>
        private static void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e)
        {
            DependencyObject depobj = e.OriginalSource as UIElement;

            while (depobj != null)
            {
                if (depobj is TextBox)
                    break;

                depobj = VisualTreeHelper.GetParent(depobj);
            }

            if (depobj != null)
            {
                var tb = (TextBox)depobj;

                if (!tb.IsKeyboardFocusWithin)
                {
                    tb.Focus();
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Resets Handled on key events that come from a TextBox, so later handlers on the route
        /// that skip handled events still receive them.
        /// </summary>
        private static void OnKeyDownEvent(object sender, KeyEventArgs e)
        {
            if (e.OriginalSource is TextBox)
            {
                e.Handled = false;
            }
        }

        private static void MoveToNextUIElement(KeyEventArgs e)
        {
            var request = new TraversalRequest(FocusNavigationDirection.Next);

            var elementWithFocus = Keyboard.FocusedElement as UIElement;

            if (elementWithFocus != null)
            {
                if (elementWithFocus.MoveFocus(request))
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// OriginalSource may be some other element; only a TextBox source is selected, and
        /// anything else is ignored.
        /// </summary>
        private static void SelectAllText(object sender, RoutedEventArgs e)
        {
            var tb = e.OriginalSource as TextBox;

            tb?.SelectAll();
        }
    }
}
