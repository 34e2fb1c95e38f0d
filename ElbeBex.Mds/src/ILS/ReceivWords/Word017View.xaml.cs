using Caliburn.Micro;

namespace ElbeBex.Mds.ILS.ReceivWords
{
    // ReSharper disable once UnusedMember.Global
    public class Word017View : ControlsGroupView
    {
    }
}
