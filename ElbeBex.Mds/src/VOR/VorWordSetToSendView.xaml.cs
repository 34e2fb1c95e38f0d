/*
 * Empty ControlsGroupView subclass serving as the view for the VOR send panel.
 */
namespace ElbeBex.Mds.VOR
{
	public class VorWordSetToSendView : ControlsGroupView
	{
	}
}
