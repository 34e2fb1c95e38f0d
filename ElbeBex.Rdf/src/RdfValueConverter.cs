/*
 * WPF converters and a resource loader for the RDF views. LifeTimeConverter shows a TimeSpan as
 * whole seconds, and InputPowerConverter shows an int with one decimal and a dB unit. Both return
 * a placeholder for null or any other type, and neither converts back. ImageResourceLoader merges
 * the module's icon dictionary into the application resources once.
 */
using System;
using System.Globalization;
using System.Reactive;
using System.Windows.Data;

namespace ElbeBex.Rdf
{
	public class DateTimeDelayConverter
	{

	}

	public class LifeTimeConverter : IValueConverter
	{
		public const string NullableValue = "-- c";
		public const string DefaultFormatString = "{0:N0} c";
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null)
			{
				return NullableValue;
			}

			if (value is TimeSpan)
			{
				// Example: 90.6 seconds becomes "91 c"; N0 rounds and uses the current culture's
				// group separator.
				return string.Format(DefaultFormatString, ((TimeSpan)value).TotalSeconds);
			}

			return NullableValue;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}

	public static class ImageResourceLoader
	{
		private static bool _isLoaded;
		/// <summary>
		/// Uses Application.Current, so it needs a running WPF application; the flag makes later
		/// calls do nothing.
		/// </summary>
		public static void EnsureImageLoaded()
		{
			if (!_isLoaded)
			{
				System.Windows.Application.Current.Resources.MergedDictionaries.Add(new System.Windows.ResourceDictionary()
				{
					Source = new Uri("pack://application:,,,/ElbeBex.Rdf;component/Images/Icons.xaml", UriKind.Absolute)
				});
				_isLoaded = true;
			}
		}

	}

	public class InputPowerConverter : IValueConverter
	{
		public const string NullableValue = "---.- дБ";
		public const string DefaultFormatString = "{0:F1} дБ";

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null)
			{
				return NullableValue;
			}

			if (value is int)
			{
				// Example: 42 becomes "42.0 дБ" in a culture with a dot as decimal separator.
				return string.Format(DefaultFormatString, value);
			}

			return NullableValue;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}

}
