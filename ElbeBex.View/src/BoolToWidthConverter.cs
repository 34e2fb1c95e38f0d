/*
 * Maps a bool to a width: true gives the number in the converter parameter, false gives 0, and
 * ConvertBack turns a width back into a bool.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ElbeBex.View
{
    public class BoolToWidthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double p;
            // The parameter is parsed with the current culture; a missing or non-numeric parameter
            // yields NaN, which WPF treats as automatic size.
            if (!double.TryParse(parameter as string, out p))
            {
                p = double.NaN;
            }
            return (bool)value ? p : 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any width farther than 0.1 from zero reads as true, so 0.05 gives false and 0.2
            // gives true.
            return Math.Abs((double)value - 0) > 0.1;
        }
    }
}
