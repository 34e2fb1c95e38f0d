/*
 * WPF view for the chart widget, using WidgetView unchanged.
 */
using System.Windows.Controls;

namespace ElbeBex.Mds
{
	public class OscilloscopeWidgetView : WidgetView
	{
		public OscilloscopeWidgetView()
		{
		}
	}
}
