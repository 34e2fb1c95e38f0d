/*
 * VOR beacon view: a ControlsGroupView subclass that adds nothing of its own.
 */
using System.Windows.Controls;
using ElbeBex.View;

namespace ElbeBex.Mds
{
    public class VorBeaconView : ControlsGroupView
    {
        public VorBeaconView()
        {
        }
    }
}
