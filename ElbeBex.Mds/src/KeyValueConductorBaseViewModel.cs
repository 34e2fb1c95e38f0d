/*
 * Base for key-value rows that conduct child items of type T, exposing a collapsed icon and the
 * widths of the left and right grid columns. Both widths start at one star each, so the two
 * columns split the row evenly until a setter changes them. Setting a GridLength equal to the
 * current one raises no notification.
 */
using System.Windows;
using ElbeBex.View;

namespace ElbeBex.Mds
{
    public class KeyValueConductorBaseViewModel<T> : ConductorAllActiveWithEvents<T> where T : class
    {
        private GridLength _leftColumnGridWidth = new GridLength(1, GridUnitType.Star);
        private GridLength _rightColumnGridWidth = new GridLength(1, GridUnitType.Star);

        public IconViewModel Icon { get; } = new IconViewModel
        {
            Visibility = Visibility.Collapsed
        };

        public GridLength LeftColumnGridWidth
        {
            get => _leftColumnGridWidth;
            set
            {
                if (value.Equals(_leftColumnGridWidth))
                {
                    return;
                }

                _leftColumnGridWidth = value;
                NotifyOfPropertyChange(() => LeftColumnGridWidth);
            }
        }

        public GridLength RightColumnGridWidth
        {
            get => _rightColumnGridWidth;
            set
            {
                if (value.Equals(_rightColumnGridWidth))
                {
                    return;
                }

                _rightColumnGridWidth = value;
                NotifyOfPropertyChange(() => RightColumnGridWidth);
            }
        }
    }
}
