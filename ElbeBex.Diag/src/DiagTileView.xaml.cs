/*
 * Declares a diagnostics tile view that adds nothing to TileView.
 */
using ElbeBex.View;

namespace ElbeBex.Diag
{
    public class DiagTileView : TileView
    {
        public DiagTileView()
        {
        }
    }
}
