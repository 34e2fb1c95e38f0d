/*
 * Merges the assembly's Icon.xaml dictionary into the application resources once, before the link
 * classes read their icons.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using ElbeBex.View;
using ElbeBex.Core;
using ElbeBex.Core.Extentions;

namespace ElbeBex.Gspn1Rcu
{
    public static class ResourceLoader
    {
        private static bool _isLoaded;

        public static void EnsureResourcesLoaded()
        {
            if (!_isLoaded)
            {
                Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/ElbeBex.Gspn1Rcu;component/Icon.xaml", UriKind.Absolute) });

                // Set after Add, so a failing Add leaves the flag false and the next call tries
                // again.
                _isLoaded = true;
            }
        }
    }
}
