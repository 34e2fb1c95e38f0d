/*
 * Turns a bool into a fill brush for bindings: false gives the lighter gray (224) and true the
 * darker (204); converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace ElbeBex.DeviceBrowser
{
	public class BoolToColorConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if ((bool)value == false)
				return new SolidColorBrush(Color.FromRgb(224,224,224));
			else
				return new SolidColorBrush(Color.FromRgb(204,204,204));
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
