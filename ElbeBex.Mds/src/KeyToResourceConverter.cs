/*
 * Binding converter that looks up a string key in the application-wide resource dictionary;
 * non-string input gives null, and reverse conversion is not supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ElbeBex.Mds
{
	public class KeyToResourceConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var key = value as string;
			if (key == null)
				return null;

			return Application.Current.Resources[key];
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
