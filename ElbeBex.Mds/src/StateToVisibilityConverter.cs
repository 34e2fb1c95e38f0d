/*
 * One-way WPF converter that shows an element only when the bound value's text equals the
 * converter parameter, for example state Error with parameter "Error"; otherwise it returns
 * Hidden, which keeps the layout space.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ElbeBex.Mds
{
    public class StateToVisibilityConverter : IValueConverter
    {
        public StateToVisibilityConverter()
        {
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.ToString() == parameter?.ToString()
                ? Visibility.Visible : Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
