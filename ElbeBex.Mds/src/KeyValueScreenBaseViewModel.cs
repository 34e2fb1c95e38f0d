/*
 * Base screen for single key-value rows. It gives each row a collapsed icon, a height and the
 * widths of its left and right grid columns. Each property raises property change only when its
 * value actually changes.
 */
using System;
using System.Windows;
using ElbeBex.View;

namespace ElbeBex.Mds
{
    public class KeyValueScreenBaseViewModel : ScreenWithEvents
    {
        private GridLength _leftColumnGridWidth = new GridLength(1, GridUnitType.Star);
        private GridLength _rightColumnGridWidth = new GridLength(1, GridUnitType.Star);
        private double _height = 26.62;
        /// <summary>
        /// Height changes smaller than this are ignored. Starting from 26.62, setting 26.625 (a
        /// difference of 0.005) does nothing, while 26.64 (a difference of 0.02) is stored and
        /// notified.
        /// </summary>
        private double _tolerance = 0.01;

        public IconViewModel Icon { get; } = new IconViewModel
        {
            Visibility = Visibility.Collapsed
        };

        public double Height
        {
            get => _height;
            set
            {
                if (Math.Abs(value - _height) < _tolerance)
                {
                    return;
                }

                _height = value;
                NotifyOfPropertyChange(() => Height);
            }
        }

        public GridLength LeftColumnGridWidth
        {
            get => _leftColumnGridWidth;
            set
            {
                // GridLength equality compares both the value and the unit type, so 1 star and 1
                // pixel count as different.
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
