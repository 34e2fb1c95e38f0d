/*
 * Merges the probe icon dictionary into the application resources once, so that the "heart-pulse"
 * and "timetable" lookups can resolve. The static flag stops repeated calls from adding duplicate
 * dictionaries.
 */
using System;
using System.Windows;

namespace ElbeBex.Probe
{
    public static class ResourceLoader
    {
        private static bool _isLoaded;
        public static void EnsureResourcesLoaded()
        {
            if (!_isLoaded)
            {
                Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary
                {
                    Source = new Uri("pack://application:,,,/ElbeBex.Probe;component/Icon.xaml", UriKind.Absolute)
                });
                // The flag is set only after a successful Add, so a failed merge is retried on the
                // next call.
                _isLoaded = true;
            }
        }
    }
}
