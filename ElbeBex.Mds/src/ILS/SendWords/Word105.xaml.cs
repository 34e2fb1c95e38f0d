using ElbeBex.Mds.VOR.SendWords;
using System.Windows.Controls;

namespace ElbeBex.Mds.ILS.SendWords
{
    /// <summary>
    /// View located by convention for Word105ViewModel.
    /// </summary>
    public class Word105View : ControlsGroupView
    {
    }
}
