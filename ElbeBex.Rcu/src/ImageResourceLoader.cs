/*
 * Merges the Icons.xaml dictionary into the running application's resources on the first call
 * only; later calls do nothing because _isLoaded is set after the merge.
 */
using System;
using System.Windows;

namespace ElbeBex.Rcu
{
    public static class ImageResourceLoader
    {
        private static bool _isLoaded;


        public static void EnsureImageLoaded()
        {
            if (!_isLoaded)
            {
                Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary {Source = new Uri(@"pack://application:,,,/ElbeBex.Rcu;component/Images/Icons.xaml", UriKind.Absolute)});
                _isLoaded = true;
            }
        }
    }
}
