/*
 * Formats an int byte rate for display: below 1024 it shows the raw number with " b/s", otherwise
 * the integer-divided kilobyte count, so 1023 gives "1023 b/s" and 1536 gives "1kb/s".
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ElbeBex.View
{
    public class ByteSpeedToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var speed = (int)value / 1024;
            return (speed == 0 ? value + " b/s" : (speed + "kb/s"));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
