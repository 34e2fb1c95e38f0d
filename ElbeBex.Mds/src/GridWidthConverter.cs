/*
 * Binding converter that scales an integer count into a width of 100 units per step, so 2 becomes
 * 200; it supports one direction only.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace ElbeBex.Mds
{
    public class GridWidthConverter : IValueConverter
    {
        public const double DefaultWidth = 100.0;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any input that is not a boxed int, including null, gives NaN and leaves the width
            // automatic.
            var width = value as int?;
            if (width == null)
                return double.NaN;
            return width*DefaultWidth;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
