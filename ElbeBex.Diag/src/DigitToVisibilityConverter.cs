/*
 * Converts a bound value to Visibility by comparing it as an integer with the converter parameter;
 * bindings can only run it one way.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ElbeBex.Diag
{
    public class DigitToVisibilityConverter : IValueConverter
    {
        public object Convert(
            object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            int valueInt;
            // A null or unparsable value or parameter leaves its integer at 0, so a null value
            // with parameter "0" shows the element, and so do two texts that both fail to parse.
            int.TryParse(value?.ToString(), out valueInt);
            int parameterInt;
            int.TryParse(parameter?.ToString(), out parameterInt);

            return valueInt == parameterInt ? Visibility.Visible : Visibility.Hidden;
        }

        public object ConvertBack(
            object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
