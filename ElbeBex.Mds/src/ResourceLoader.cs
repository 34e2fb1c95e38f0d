/*
 * Merges the package's icon resource dictionary into the application resources once per process; a
 * static flag makes every later call a no-op.
 */
using System;
using System.Windows;

namespace ElbeBex.Mds
{
	public static class ResourceLoader
	{
		#region Fields

		private static bool _isLoaded;

		#endregion

		#region Methods

		public static void EnsureResourcesLoaded()
		{
			if (!_isLoaded)
			{
				Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary
				{
					Source = new Uri("pack://application:,,,/ElbeBex.Mds;component/Icon.xaml", UriKind.Absolute)
				});
				_isLoaded = true;
			}
		}

		#endregion
	}
}
