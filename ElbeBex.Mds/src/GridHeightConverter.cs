/*
 * Binding converter that scales an integer count into a height of 25 units per step; for example,
 * 3 becomes 75.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ElbeBex.Mds
{
	public class GridHeightConverter : IValueConverter
	{
		public const double DefaultHeight = 25.0;

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Any input that is not a boxed int, including null, gives NaN, which WPF sizing
			// treats as automatic.
			var height = value as int?;
			if (height == null)
				return double.NaN;
			return height * DefaultHeight;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
