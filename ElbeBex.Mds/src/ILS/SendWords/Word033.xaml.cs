/*
 * Empty view class for the word 033 panel.
 */
using Caliburn.Micro;
using System.Reactive;

namespace ElbeBex.Mds.ILS.SendWords
{
    public class Word033View : ControlsGroupView
    {
    }
}
