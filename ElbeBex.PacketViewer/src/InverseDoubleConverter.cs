/*
 * Binding converter that negates a double in both directions, so 30 becomes -30 and back again; a
 * value that is not a double fails the cast.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ElbeBex.PacketViewer
{
    public class InverseDoubleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return -(double)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return -(double)value;
        }
    }
}
