/*
 * Merges the Events icon dictionary into the application resources once, guarded by a static flag
 * set after the add, so FindResource lookups such as EventToolLink's icon can succeed.
 */
using System;
using System.Windows;

namespace ElbeBex.Events
{
    public static class ResourceLoader
    {
        private static bool _isLoaded;

        public static void EnsureResourcesLoaded()
        {
            if( !_isLoaded )
            {
                Application.Current.Resources.MergedDictionaries.Add( new ResourceDictionary()
                {
                    Source = new Uri( "pack://application:,,,/ElbeBex.Events;component/Icons.xaml" , UriKind.Absolute )
                } );
                _isLoaded = true;
            }
        }
    }
}
