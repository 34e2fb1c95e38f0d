/*
 * Maps bool to double for bindings: true becomes 1, while false or null becomes 0.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ElbeBex.Mds
{
    public class BoolToDoubleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value != null) && ((bool)value) ? 1d : 0d;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any magnitude above 0.1 reads back as true, so 0.05 gives false and 1 or -1 gives
            // true.
            return Math.Abs((double)value - 0) > 0.1;
        }
    }
}
