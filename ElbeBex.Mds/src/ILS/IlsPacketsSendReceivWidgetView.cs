/*
 * Empty WidgetView subclass; its look and behavior come from WidgetView.
 */
using System.Windows;
using ElbeBex.View;

namespace ElbeBex.Mds.ILS
{
    public class IlsPacketsSendReceivWidgetView : WidgetView
    {
        public IlsPacketsSendReceivWidgetView()
        {
        }
    }
}
