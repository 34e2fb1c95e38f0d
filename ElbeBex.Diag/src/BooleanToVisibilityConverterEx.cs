/*
 * Three WPF binding converters: one turns a bool into a Visibility, one shows an element only when
 * a bound string is non-null, and one converts between StateEnum values and fixed display labels
 * in both directions. The boolean converter's parameter chooses whether false hides an element and
 * keeps its layout space, or collapses it and frees that space.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ElbeBex.Diag {
    public class BooleanToVisibilityConverterEx : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Equals on the object parameter matches only the exact, case-sensitive string
            // "hidden", which gives Hidden for false. Any other parameter, or none, gives
            // Collapsed.
            if (parameter != null && parameter.Equals("hidden"))
                return (bool) value ? Visibility.Visible : Visibility.Hidden;
            return (bool) value ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            // Only Visible maps back to true, so both Hidden and Collapsed read back as false.
            return (Visibility)value == Visibility.Visible;
        }
    }

    public class StringToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // An empty string counts as non-null and is shown. A bound value that is not a string
            // makes the cast throw.
            return (string) value != null ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
    
    public class StateToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) {
                return null;
            }

            // A null value passes through as null. A value that is not a StateEnum fails to unbox,
            // and a number outside the four members throws ArgumentOutOfRangeException.
            switch ((StateEnum) value) {
                case StateEnum.Unknown:
                    return "Неизвестно";
                case StateEnum.Ok:
                    return "Норма";
                case StateEnum.Warning:
                    return "Ухудшение";
                case StateEnum.Alarm:
                    return "Авария";
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) {
                return null;
            }

            // The labels must match the ones in Convert character for character, or the round trip
            // throws.
            switch ((string) value) {
                case "Неизвестно":
                    return StateEnum.Unknown;
                case "Норма":
                    return StateEnum.Ok;
                case "Ухудшение":
                    return StateEnum.Warning;
                case "Авария":
                    return StateEnum.Alarm;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
