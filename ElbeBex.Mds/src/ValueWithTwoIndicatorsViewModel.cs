/*
 * View models for a value shown as two state lamps. Each IndicatorViewModel holds one StateEnum,
 * which starts as Unknown. The two-lamp model owns a fixed pair of indicators, an enabled flag and
 * the widths of its two columns. Both columns start at one star, so the lamps split the width
 * evenly until an owner changes a width.
 */
using System.Windows;
using ElbeBex.View;

namespace ElbeBex.Mds
{
    /// <summary>
    /// One lamp of a two-lamp value: its caption and state.
    /// </summary>
    public class IndicatorViewModel : ScreenWithEvents
    {
        private StateEnum _state = StateEnum.Unknown;

        public StateEnum State
        {
            get { return _state; }
            set
            {
                if (value == _state) return;
                _state = value;
                NotifyOfPropertyChange(() => State);
            }
        }
    }

    /// <summary>
    /// A value shown by two lamps side by side (e.g. the two receiver units, or the two mains).
    /// </summary>
    public class ValueWithTwoIndicatorsViewModel : ScreenWithEvents, ICanDisable
    {
        private bool _isEnabled = true;
        private GridLength _leftColumnGridWidth = new GridLength(1, GridUnitType.Star);
        private GridLength _rightColumnGridWidth = new GridLength(1, GridUnitType.Star);

        /// <summary>
        /// Created once and never replaced, so bindings to the lamps stay valid. Owners change a
        /// lamp's State instead of swapping the lamp.
        /// </summary>
        public IndicatorViewModel FirstIndicator { get; } = new IndicatorViewModel();

        public IndicatorViewModel SecondIndicator { get; } = new IndicatorViewModel();

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (value == _isEnabled) return;
                _isEnabled = value;
                NotifyOfPropertyChange(() => IsEnabled);
            }
        }

        public GridLength LeftColumnGridWidth
        {
            get { return _leftColumnGridWidth; }
            set
            {
                // Unlike the other setters, this one has no equality check, so every assignment
                // raises a change notification, even for the same width.
                _leftColumnGridWidth = value;
                NotifyOfPropertyChange(() => LeftColumnGridWidth);
            }
        }

        public GridLength RightColumnGridWidth
        {
            get { return _rightColumnGridWidth; }
            set
            {
                _rightColumnGridWidth = value;
                NotifyOfPropertyChange(() => RightColumnGridWidth);
            }
        }
    }
}
