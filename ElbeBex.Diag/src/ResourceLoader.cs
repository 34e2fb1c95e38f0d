/*
 * Adds two dictionaries in one pass behind a static flag; it reads Application.Current, so a
 * running WPF application is required.
 */
using System;
using System.Windows;

namespace ElbeBex.Diag
{
    /// <summary>
    /// Merges this assembly's icon and tile style dictionaries into the application resources at most once.
    /// </summary>
    public static class ResourceLoader
    {
        private static bool _isLoaded;

        public static void EnsureResourcesLoaded()
        {
            if (!_isLoaded)
            {
                Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary
                {
                    Source = new Uri("pack://application:,,,/ElbeBex.Diag;component/Images/Icons.xaml", UriKind.Absolute)
                });
                // Merged after the icons, so on a shared key the tile styles win, because later
                // merged dictionaries take precedence.
                Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary
                {
                    Source = new Uri("pack://application:,,,/ElbeBex.Diag;component/TileStyles.xaml", UriKind.Absolute)
                });
                // Set only after both adds succeed; if one throws, the next call tries again and
                // may add the icons twice.
                _isLoaded = true;
            }
        }
    }
}
