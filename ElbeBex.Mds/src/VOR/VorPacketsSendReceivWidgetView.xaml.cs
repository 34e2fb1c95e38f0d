/*
 * Empty WidgetView subclass, paired by name with the VOR words widget view model.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ElbeBex.Mds.VOR
{
	public class VorPacketsSendReceivWidgetView: WidgetView
	{
		
	}
}
