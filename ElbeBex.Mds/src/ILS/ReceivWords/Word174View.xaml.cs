using Caliburn.Micro;

namespace ElbeBex.Mds.ILS.ReceivWords
{
    // ReSharper disable once UnusedMember.Global
    public class Word174View : ControlsGroupView
    {
        /// <summary>
        /// The constructor is empty; the layout comes from ControlsGroupView.
        /// </summary>
        public Word174View() { }

    }
}
