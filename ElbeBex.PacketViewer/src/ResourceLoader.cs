/*
 * Merges the icon resource dictionary into the running application's resources the first time it
 * is asked; the static flag turns every later call into a no-op.
 */
using System;
using System.Windows;

namespace ElbeBex.PacketViewer
{
    public static class ResourceLoader
    {
        private static bool _isLoaded;

        public static void EnsureResourcesLoaded()
        {
            if (!_isLoaded)
            {
                Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/ElbeBex.PacketViewer;component/Icon.xaml", UriKind.Absolute) });
                _isLoaded = true;
            }
        }
    }
}
