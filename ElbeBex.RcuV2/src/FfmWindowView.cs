/*
 * A window view with an empty constructor that takes everything from RcuBaseWindowView.
 */
namespace ElbeBex.RcuV2
{
    public class FfmWindowView : RcuBaseWindowView
    {
        public FfmWindowView()
        {
        }
    }
}
