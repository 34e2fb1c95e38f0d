/*
 * Merges the assembly's Icon.xaml resource dictionary into the application resources once per
 * process, tracked by a static flag.
 */
using System;
using System.Windows;

namespace ElbeBex.DmRcu
{
    public static class ResourceLoader
    {
        private static bool _isLoaded;

        public static void EnsureResourcesLoaded()
        {
            if (!_isLoaded)
            {
                var dict = new ResourceDictionary
                {
                    Source = new Uri("pack://application:,,,/ElbeBex.DmRcu;component/Icon.xaml",
                        UriKind.Absolute)
                };

                Application.Current.Resources.MergedDictionaries.Add(dict);
                // The flag is set only after a successful Add, so if loading the dictionary
                // throws, the next call tries again.
                _isLoaded = true;
            }
        }
    }
}
