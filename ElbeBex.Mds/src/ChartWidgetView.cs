/*
 * An empty WidgetView subclass whose constructor adds no behaviour.
 */
namespace ElbeBex.Mds;

public class ChartWidgetView : WidgetView
{
    public ChartWidgetView()
    {
    }
}
