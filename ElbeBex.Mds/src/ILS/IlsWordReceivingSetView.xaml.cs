/*
 * Empty view class for a receiving panel; its width is set from the view model.
 */
using System.Windows.Controls;

namespace ElbeBex.Mds.ILS
{
    public class IlsWordReceivingSetView : ControlsGroupView
    {
    }
}
