/*
 * Merges the module's icon dictionary into the application resources once, so icon lookups such as
 * "appbar_cogs" can find it. A static flag stops it being merged twice.
 */
using System.Windows;

namespace ElbeBex.Cfg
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
                    Source = new System.Uri("pack://application:,,,/ElbeBex.Cfg;component/Images/Icons.xaml", System.UriKind.Absolute),
                });
                // Set only after Add succeeds, so a failed load leaves the flag false and the next
                // call tries again.
                _isLoaded = true;
            }
        }
    }
}
