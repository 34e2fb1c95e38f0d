/*
 * Window view that adds nothing to RcuBaseWindowView; its constructor is empty.
 */
namespace ElbeBex.RcuV2
{
    public class LocalizerWindowView : RcuBaseWindowView
    {
        public LocalizerWindowView()
        {
        }
    }
}
