/*
 * A DME device window that adds nothing to RcuBaseWindowView.
 */
namespace ElbeBex.RcuV2
{
    public class DmeWindowView : RcuBaseWindowView
    {
    }
}
