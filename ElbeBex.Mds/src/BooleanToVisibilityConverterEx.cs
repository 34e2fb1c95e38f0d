/*
 * Maps bool to Visibility. True always gives Visible, and false gives Collapsed or the Visibility
 * passed as the converter parameter.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ElbeBex.Mds
{
    public class BooleanToVisibilityConverterEx : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter != null)
            {
                // A parameter that is not a Visibility value falls back to Collapsed.
                return (bool)value ? Visibility.Visible : parameter as Visibility? ?? Visibility.Collapsed;
            }
            return (bool)value ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only Visible maps back to true; Hidden and Collapsed both give false.
            return ((Visibility)value) == Visibility.Visible;
        }
    }
}
