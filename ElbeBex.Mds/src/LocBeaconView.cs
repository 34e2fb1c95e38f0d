/*
 * Empty view class for the LOC parameter group with a default constructor.
 */
namespace ElbeBex.Mds
{
    public class LocBeaconView : ControlsGroupView
    {
        public LocBeaconView()
        {
        }
    }
}
