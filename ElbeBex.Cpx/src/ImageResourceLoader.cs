using System;
using System.Windows;

namespace ElbeBex.Cpx
{
    /// <summary>
    /// Merges the tool's icon dictionary into the application resources once per process.
    /// </summary>
    public static class ImageResourceLoader
    {
        private static bool _isLoaded;

        public static void EnsureImageLoaded()
        {
            if (_isLoaded) return;

            Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary()
            {
                Source = new Uri("pack://application:,,,/ElbeBex.Cpx;component/Images/Icons.xaml", UriKind.Absolute)
            });
            _isLoaded = true;
        }
    }
}
