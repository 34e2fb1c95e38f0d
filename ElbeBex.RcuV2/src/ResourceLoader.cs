using System;
using System.Windows;

namespace ElbeBex.RcuV2
{
    /// <summary>
    /// Merges the part's icons (Icon.xaml) and its grid cell and menu styles (Styles.xaml) into the application
    /// resources once.
    /// </summary>
    public static class ResourceLoader
    {
        private static bool _isLoaded;

        public static void EnsureResourcesLoaded()
        {
            if (_isLoaded || Application.Current == null)
                return;
            foreach (var name in new[] { "Icon.xaml", "Styles.xaml" })
                Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/ElbeBex.RcuV2;component/" + name, UriKind.Absolute) });
            _isLoaded = true;
        }
    }
}
