/*
 * Declares a sealed, empty view type that inherits everything from WidgetView.
 */
using Net.Services.ASCD;

namespace ElbeBex.Mds
{
	public sealed class VorOutputSelectorView : WidgetView
	{
	}
}
