/*
 * An empty view class for the localizer control grid; all of its behaviour is inherited from
 * ExtendedGridView.
 */
namespace ElbeBex.RcuV2
{
    public class LocControlGridView : ExtendedGridView
    {
        public LocControlGridView()
        {
        }
    }
}
