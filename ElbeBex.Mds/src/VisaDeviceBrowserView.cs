/*
 * WPF view for the device browser widget, using WidgetView unchanged.
 */
using System.Windows.Controls;

namespace ElbeBex.Mds
{
	public class VisaDeviceBrowserView : WidgetView
	{
		public VisaDeviceBrowserView()
		{
		}
	}
}
