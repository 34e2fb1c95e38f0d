/*
 * Merges the icon resource dictionary into the application's resources once. The static flag stops
 * later calls from adding a second copy, and Application.Current must already exist.
 */
using System;
using System.Windows;

namespace ElbeBex.TraceViewer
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
                    Source = new Uri("pack://application:,,,/ElbeBex.TraceViewer;component/Images/Icons.xaml", UriKind.Absolute)
                });
                _isLoaded = true;
            }
        }
    }
}
