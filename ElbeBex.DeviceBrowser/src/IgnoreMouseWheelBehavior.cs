/*
 * Stops children of the element from handling the mouse wheel, and lets the wheel event bubble
 * from the element itself to its ancestors.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace ElbeBex.DeviceBrowser
{
	public sealed class IgnoreMouseWheelBehavior : Behavior<UIElement>
	{
		protected override void OnAttached()
		{
			base.OnAttached();

			this.AssociatedObject.PreviewMouseWheel += this.AssociatedObject_PreviewMouseWheel;
		}

		protected override void OnDetaching()
		{
			this.AssociatedObject.PreviewMouseWheel -= this.AssociatedObject_PreviewMouseWheel;

			base.OnDetaching();
		}

		private void AssociatedObject_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			// Marking the preview handled keeps the original wheel event from reaching its target;
			// the copy raised below starts at the element.
			e.Handled = true;

			var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
			eventArg.RoutedEvent = UIElement.MouseWheelEvent;

			this.AssociatedObject.RaiseEvent(eventArg);
		}
	}
}
