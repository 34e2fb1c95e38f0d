/*
 * Adds the Icons.xaml dictionary from this assembly to the application's merged resources. The
 * _isLoaded flag makes later calls return without adding it again.
 */
using System;
using System.Windows;

namespace ElbeBex.Guid
{
    public static class ImageResourceLoader
    {
        private static bool _isLoaded;

        public static void EnsureImageLoaded()
        {
            if (_isLoaded) return;

            Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary()
            {
                Source =
                    new Uri(
                        "pack://application:,,,/ElbeBex.Guid;component/Images/Icons.xaml",
                        UriKind.Absolute)
            });
            _isLoaded = true;
        }
    }
}
