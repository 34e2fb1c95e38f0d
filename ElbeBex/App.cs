using System;
using System.Windows;

namespace ElbeBex
{
    /// <summary>
    /// The program: a WPF application whose start is done by <see cref="AppBootstrapper"/>.
    /// </summary>
    public class App : Application
    {
        public App()
        {
            Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/ElbeBex;component/AppResources.xaml", UriKind.Absolute) });
            // Hooks the bootstrapper to this application's Startup and Exit.
            new AppBootstrapper().Initialize();
        }

        [STAThread]
        public static void Main()
        {
            new App().Run();
        }
    }
}
