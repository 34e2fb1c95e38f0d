/*
 * One entry of a combo box: Tag carries the key used to find the entry on selection, and its icon
 * starts collapsed.
 */
using System.Windows;
using ElbeBex.View;

namespace ElbeBex.Mds
{
    public class ComboBoxItemViewModel : ScreenWithEvents
    {
        public object Tag { get; set; }

        public IconViewModel Icon { get; } = new IconViewModel
        {
            Visibility = Visibility.Collapsed
        };
    }
}
