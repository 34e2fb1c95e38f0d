/*
 * Empty view class for the frequency combo box with up and down buttons.
 */
using Caliburn.Micro;
using System.Windows.Controls;

namespace ElbeBex.Mds.ILS.SendWords
{
    public class WordFreqComboBoxView : ComboBoxWithUpDownView
    {
    }
}
