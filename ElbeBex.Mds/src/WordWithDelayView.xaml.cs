using System.Windows.Controls;

namespace ElbeBex.Mds
{
    /// <summary>
    /// View for WordWithDelayViewModel with a close button.
    /// </summary>
    public class WordWithDelayView : ControlsGroupWithClosingView
    {
        public WordWithDelayView()
        {
        }
    }
}
