/*
 * Declares a diagnostics window view with no behavior beyond TileWindowView.
 */
namespace ElbeBex.Diag
{
    public class DiagWindowView : TileWindowView
    {
        public DiagWindowView()
        {
        }
    }
}
