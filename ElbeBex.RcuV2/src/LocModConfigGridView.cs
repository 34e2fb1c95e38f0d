/*
 * An empty view class that derives from ExtendedGridView and adds nothing.
 */
namespace ElbeBex.RcuV2
{
	public class LocModConfigGridView : ExtendedGridView
	{
	}
}
