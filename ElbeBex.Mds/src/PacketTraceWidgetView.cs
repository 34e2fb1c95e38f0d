/*
 * Declares a view type with only an empty constructor.
 */
namespace ElbeBex.Mds
{
    public class PacketTraceWidgetView : WidgetView
    {
        public PacketTraceWidgetView()
        {
        }
    }
}
