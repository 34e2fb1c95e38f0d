/*
 * Makes the toggle react only to clicks on its elements named "Sign" or "Circle", or to double
 * clicks; other single clicks go to its parent instead.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace ElbeBex.DeviceBrowser
{
	public sealed class DoubleClickForExpanderButtonBehavior : Behavior<ToggleButton>
	{
		protected override void OnAttached()
		{
			base.OnAttached();

			this.AssociatedObject.PreviewMouseDown += this.AssociatedObject_PreviewMouseClick;
		}

		protected override void OnDetaching()
		{
			this.AssociatedObject.PreviewMouseDown -= this.AssociatedObject_PreviewMouseClick;

			base.OnDetaching();
		}

		private void AssociatedObject_PreviewMouseClick(object sender, MouseButtonEventArgs e)
		{
			// Handling the preview stops the original press, so only the MouseDown raised below
			// reaches the button or its parent.
			e.Handled = true;
			var p = e.GetPosition (sender as IInputElement);
			var v = (sender as UIElement).InputHitTest (p) as FrameworkElement;
			// InputHitTest returns the innermost element under the pointer, so a click counts only
			// when a named part is that element itself.
			if (v.Name == "Sign" || v.Name == "Circle" || e.ClickCount >= 2)
			{
				var eventArg = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, e.ChangedButton);
				eventArg.RoutedEvent = UIElement.MouseDownEvent;
				this.AssociatedObject.RaiseEvent(eventArg);
			}
			else
			{
				var eventArg = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, e.ChangedButton);
				eventArg.RoutedEvent = UIElement.MouseDownEvent;
				(this.AssociatedObject.Parent as UIElement).RaiseEvent(eventArg);
			}
		}
	}
}
