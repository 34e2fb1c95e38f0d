/*
 * WPF view for the oscilloscope panel, using WidgetsPanelView unchanged.
 */
using System.Windows.Controls;

namespace ElbeBex.Mds
{
	public class OscilloscopeWidgetPanelView : WidgetsPanelView
	{
		public OscilloscopeWidgetPanelView()
		{
		}
	}
}
