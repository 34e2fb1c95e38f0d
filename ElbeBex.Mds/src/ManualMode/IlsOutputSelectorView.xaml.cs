/*
 * A view class that adds nothing to the ControlsGroupView it derives from.
 */
using System.Windows.Controls;
using ElbeBex.View;

namespace ElbeBex.Mds.ManualMode
{
    public class IlsOutputSelectorView : ControlsGroupView
    {
        public IlsOutputSelectorView()
        {
        }
    }
}
