// Stand-in for Caliburn.Micro 3 (WPF platform): BootstrapperBase, the start's hook into the application:
// Initialize wires the UI thread and IoC to the overrides and the application's Startup/Exit to OnStartup/OnExit.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;

namespace Caliburn.Micro
{
    /// <summary>
    /// Initialize hooks the application's events, runs Configure and points IoC at the overrides.
    /// Unlike Caliburn.Micro's Initialize, it never calls SelectAssemblies.
    /// </summary>
    public abstract class BootstrapperBase
    {
        private readonly bool _useApplication;
        private bool _initialized;

        protected BootstrapperBase(bool useApplication = true)
        {
            _useApplication = useApplication;
        }

        protected Application Application { get; private set; }

        public void Initialize()
        {
            if (_initialized)
                return;
            _initialized = true;
            PlatformSetup.Install();
            if (_useApplication && Application.Current != null)
            {
                Application = Application.Current;
                Application.Startup += OnStartup;
                Application.Exit += OnExit;
                Application.DispatcherUnhandledException += OnUnhandledException;
            }
            Configure();
            IoC.GetInstance = GetInstance;
            IoC.GetAllInstances = GetAllInstances;
            IoC.BuildUp = BuildUp;
        }

        protected virtual void Configure()
        {
        }

        /// <summary>The assemblies that hold the application's view models and views.</summary>
        protected virtual IEnumerable<Assembly> SelectAssemblies()
        {
            return new[] { (Assembly.GetEntryAssembly() ?? GetType().Assembly) };
        }

        protected virtual object GetInstance(Type service, string key)
        {
            // Caliburn.Micro maps IWindowManager to WindowManager here. This one creates the
            // requested type as is, so DisplayRootViewFor needs an overriding GetInstance.
            return Activator.CreateInstance(service);
        }

        protected virtual IEnumerable<object> GetAllInstances(Type service)
        {
            return new[] { Activator.CreateInstance(service) };
        }

        protected virtual void BuildUp(object instance)
        {
        }

        protected virtual void OnStartup(object sender, StartupEventArgs e)
        {
        }

        protected virtual void OnExit(object sender, EventArgs e)
        {
        }

        protected virtual void OnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
        }

        /// <summary>Shows the view model of the given type (from IoC) in the main window.</summary>
        protected void DisplayRootViewFor(Type viewModelType, IDictionary<string, object> settings = null)
        {
            IoC.Get<IWindowManager>().ShowWindow(IoC.GetInstance(viewModelType, null), null, settings);
        }

        protected void DisplayRootViewFor<TViewModel>(IDictionary<string, object> settings = null)
        {
            DisplayRootViewFor(typeof(TViewModel), settings);
        }
    }
}
