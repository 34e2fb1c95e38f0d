/*
 * Declares an empty view type that inherits everything from WidgetView.
 */
using System.Windows;

namespace ElbeBex.Mds
{
	public class VorIndicatorView : WidgetView
	{
	}
}
