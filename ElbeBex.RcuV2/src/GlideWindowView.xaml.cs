/*
 * A Glide window view that adds nothing to RcuBaseWindowView.
 */
namespace ElbeBex.RcuV2
{
	public class GlideWindowView : RcuBaseWindowView
	{
		public GlideWindowView()
		{
		}
	}
}
