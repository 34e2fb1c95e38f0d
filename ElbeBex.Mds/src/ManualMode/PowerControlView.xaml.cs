/*
 * Code-behind for the power control group view; it adds nothing to ControlsGroupView.
 */
using System.Windows.Controls;
using ElbeBex.View;

namespace ElbeBex.Mds.ManualMode
{
    public class PowerControlView : ControlsGroupView
    {
        public PowerControlView()
        {
        }
    }
}
