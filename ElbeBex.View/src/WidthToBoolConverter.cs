/*
 * Reverse of BoolToWidthConverter: a width becomes true unless it is exactly 0, and ConvertBack
 * turns true into the parameter width and false into 0.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ElbeBex.View
{
    public class WidthToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !((double)value == 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double p;
            // A missing or non-numeric parameter, parsed with the current culture, gives NaN.
            if (!double.TryParse(parameter as string, out p))
            {
                p = double.NaN;
            }
            // The int 0 is promoted to double, so both branches return a boxed double.
            return (bool)value ? p : 0;
        }
    }
}
