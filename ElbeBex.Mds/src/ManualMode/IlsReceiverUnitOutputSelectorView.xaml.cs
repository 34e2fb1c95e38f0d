/*
 * ILS receiver output selector view; layout comes entirely from ControlsGroupView.
 */
#region using

using ElbeBex.View;

#endregion

namespace ElbeBex.Mds.ManualMode
{
    public class IlsReceiverUnitOutputSelectorView : ControlsGroupView
    {

    }
}
