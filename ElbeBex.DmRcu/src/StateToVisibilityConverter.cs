/*
 * Shows an element only when the bound value's text equals the converter parameter's text; the
 * conversion works in one direction only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ElbeBex.DmRcu
{
    public class StateToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Both sides are compared as strings, so an enum value Error matches the parameter
            // "Error"; Hidden keeps the element's layout space.
            return value?.ToString() == parameter?.ToString()
                ? Visibility.Visible
                : Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
