/*
 * A table view with no members of its own; the ARINC trace view model casts its view to this type
 * to reach the DataGrid.
 */
using ElbeBex.View;

namespace ElbeBex.Mds
{
    public class ArincPacketTraceView : TableView
    {
    }
}
