/*
 * WPF view for the packet send widget, adding nothing.
 */
using System.Windows.Controls;

namespace ElbeBex.Mds
{
	public class PacketSendWidgetView : WidgetView
	{
	}
}
