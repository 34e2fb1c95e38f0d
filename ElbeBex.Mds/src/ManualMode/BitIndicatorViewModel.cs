/*
 * View models for a single on/off indicator icon. The base class maps a bool to a coloured icon.
 * The generic subclass pulls a title and that bool out of a T on each Update, so a parent can push
 * one value into many indicators.
 */
using System;
using System.Windows;
using System.Windows.Media;
using ElbeBex.View;

namespace ElbeBex.Mds.ManualMode
{
    public class BitIndicatorViewModel : ScreenWithEvents
    {
        public IconViewModel Icon { get; } = new IconViewModel { Visibility = Visibility.Collapsed };

        public BitIndicatorViewModel()
        {
            Icon.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Shows the neutral "unknown" look and resets the stored state to false.
        /// </summary>
        public void SetToUnknown()
        {
            _state = false;
            Icon.IconBrush = Brushes.LightGray;
            Icon.IconName = "help_circle_outline";
        }

        private bool _state;
        public void Set(bool state)
        {
            _state = state;
            Icon.IconBrush = _state ? Brushes.Green : Brushes.Gray;
            Icon.IconName = _state ? "power_cycle" : "power_off";
        }
    }

    public class BitIndicatorViewModel<T> : BitIndicatorViewModel, IUpdatable<T>
    {
        private readonly Func<T, string> _title;
        private readonly Func<T, bool> _state;

        public BitIndicatorViewModel(Func<T, string> title, Func<T, bool> state)
        {
            _title = title;
            _state = state;
        }

        public void Update(T value)
        {
            DisplayName = _title(value);
            Set(_state(value));
        }

        public void WriteChanges(T value) { }
    }
}
