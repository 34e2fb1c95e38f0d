/*
 * Adds no members, so all grid behaviour comes from ExtendedGridView.
 */
namespace ElbeBex.RcuV2
{
    public class DmeV21ImpulseView : ExtendedGridView
    {
    }
}
