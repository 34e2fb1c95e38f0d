/*
 * Read-only row that shows a text value next to an icon describing a state: on uses green with one
 * icon, off uses grey with another, and the unknown state uses light grey with a help icon.
 */
using System.Windows;
using System.Windows.Media;

namespace ElbeBex.Mds
{
    /// <summary>
    /// Модель вьюхи конфигурации с изменяемым значением состояния
    /// </summary>
    public class ValueWithStateViewModel : KeyValueScreenBaseViewModel
    {
        private string _value;

        public ValueWithStateViewModel()
        {
            // The 10* and 8* widths split the row 10:8, giving the name column 10/18 of the width,
            // about 56%.
            LeftColumnGridWidth = new GridLength(10, GridUnitType.Star);
            RightColumnGridWidth = new GridLength(8, GridUnitType.Star);
            Icon.Visibility = Visibility.Visible;
            Height = 20.62;
        }

        public string Value
        {
            get { return _value; }
            set
            {
                if (value == _value) return;
                _value = value;
                NotifyOfPropertyChange(() => Value);
            }
        }

        public void SetToUnknown()
        {
            Value = "Неизвестно";
            Icon.IconBrush = Brushes.LightGray;
            Icon.IconName = "help_circle_outline";
        }

        public void Set(bool state)
        {
            Value = state ? "Включено" : "Отключено";
            Icon.IconBrush = state ? Brushes.Green : Brushes.Gray;
            Icon.IconName = state ? "power_cycle" : "power_off";
        }

        /// <summary>
        /// Uses the same icon rule as Set(bool), but the caller supplies the text instead of the
        /// fixed on/off wording.
        /// </summary>
        public void Set(string value, bool state)
        {
            Value = value;
            Icon.IconBrush = state ? Brushes.Green : Brushes.Gray;
            Icon.IconName = state ? "power_cycle" : "power_off";
        }
    }
}
