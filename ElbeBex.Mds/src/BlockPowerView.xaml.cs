/*
 * Widget view class that derives from WidgetView and adds nothing beyond an empty constructor.
 */
using ElbeBex.View;

namespace ElbeBex.Mds
{
    public class BlockPowerView : WidgetView
    {
        public BlockPowerView()
        {
        }

        
    }
}
