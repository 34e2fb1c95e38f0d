/*
 * An empty WidgetView subclass whose constructor adds no behaviour.
 */
namespace ElbeBex.Mds;

public class GeneralDeviceDataWidgetView : WidgetView
{
    public GeneralDeviceDataWidgetView()
    {
    }
}
