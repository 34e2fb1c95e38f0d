/*
 * Empty view class deriving from ControlsGroupView; its constructor adds nothing.
 */
namespace ElbeBex.Mds
{
    public class ArincWordWithAddressSelectionView : ControlsGroupView
    {
        public ArincWordWithAddressSelectionView()
        {
        }
    }
}
