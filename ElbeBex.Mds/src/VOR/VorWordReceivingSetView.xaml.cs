/*
 * Empty ControlsGroupView subclass serving as the view for one receiving channel set.
 */
namespace ElbeBex.Mds.VOR
{
	public class VorWordReceivingSetView : ControlsGroupView
	{
		
	}
}
