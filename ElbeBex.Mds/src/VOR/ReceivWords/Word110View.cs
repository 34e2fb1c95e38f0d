/*
 * Empty ControlsGroupView subclass with only a constructor; its appearance comes from
 * ControlsGroupView.
 */
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using ElbeBex.View;
using Net.Services.ASCD;
using Net.Services.Mds;

namespace ElbeBex.Mds.VOR.ReceivWords
{
    public class Word110View : ControlsGroupView
    {
        public Word110View()
        {
        }
    }
}
