/*
 * Merges the Icons.xaml resource dictionary from the ElbeBex.Mds assembly into the current
 * application's resources. The static flag turns every later call into a no-op, so the dictionary
 * is added at most once per run.
 */
using System;
using System.Windows;

namespace ElbeBex.Mds
{
    public static class ImageResourceLoader
    {
        private static bool _isLoaded;

        public static void EnsureImageLoaded()
        {
            if (!_isLoaded)
            {
                Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary()
                {
                    Source = new Uri("pack://application:,,,/ElbeBex.Mds;component/Images/Icons.xaml", UriKind.Absolute)
                });

                _isLoaded = true;
            }
        }
    }
}
