/*
 * Empty widget view with a default constructor and no extra behaviour.
 */
namespace ElbeBex.Mds
{
    public class Gspn1WidgetView : WidgetView
    {
        public Gspn1WidgetView()
        { 
        }
    }
}
