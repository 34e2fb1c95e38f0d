/*
 * Empty view class deriving from ControlsGroupView, with no behaviour of its own.
 */
namespace ElbeBex.Mds
{
    using System.Windows.Controls;

    public class GlideBeaconView : ControlsGroupView
    {
        public GlideBeaconView()
        {
        }
    }
}
