/*
 * Empty view class for the word 017 panel.
 */
using System.Windows.Controls;

namespace ElbeBex.Mds.ILS.SendWords
{
    public class Word017View : ControlsGroupView
    {
    }
}
