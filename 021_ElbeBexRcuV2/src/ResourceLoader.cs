using System;
using System.Windows;

namespace ElbeBex.RcuV2
{
    /// <summary>
    /// Merges the part's icons (Icon.xaml) into the application resources once.
    /// </summary>
    public static class ResourceLoader
    {
        private static bool _isLoaded;

        public static void EnsureResourcesLoaded()
        {
            if (_isLoaded || Application.Current == null)
                return;
            Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/ElbeBex.RcuV2;component/Icon.xaml", UriKind.Absolute) });
            _isLoaded = true;
        }
    }
}
