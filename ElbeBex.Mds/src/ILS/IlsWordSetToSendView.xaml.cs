/*
 * Empty view class for the sending panel; its width is set from the view model.
 */
using System.Windows.Controls;

namespace ElbeBex.Mds.ILS
{
    public class IlsWordSetToSendView : ControlsGroupView
    {
    }
}
