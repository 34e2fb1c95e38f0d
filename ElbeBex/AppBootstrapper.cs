/*
 * Configure builds the MEF container that every later IoC request resolves against, and
 * GetInstance, GetAllInstances and BuildUp route Caliburn's IoC calls to that container. OnStartup
 * then works in a fixed order: the language is applied, the host and the program's details are
 * added to the container, the network is loaded, services and saved state are registered, the
 * network is initialized, and only then is the shell shown. OnExit releases the host, then the
 * network, then the container.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Caliburn.Micro;
using ElbeBex.Core;
using ElbeBex.UrbNet;
using ElbeBex.View;
using ElbeBex.View.Localization;
using Net.Services;
using NLog;

namespace ElbeBex
{
    /// <summary>
    /// The start: MEF over the parts behind Caliburn's IoC, the language, the network loaded with the saved
    /// settings and its services registered, then the shell; the network is disposed on exit.
    /// </summary>
    public class AppBootstrapper : BootstrapperBase
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Set in Configure before any IoC call and disposed last in OnExit, after the host and
        /// network that were resolved through it.
        /// </summary>
        private CompositionContainer _container;
        private UrbNetServiceAdapter _net;
        private UrbHost _host;

        protected override void Configure()
        {
            // Threads started from now on (the network's among them) take these cultures.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture;
            CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CurrentUICulture;
            // The device database's texts are cp1251.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            _container = PartComposition.CreateContainer(
                PartComposition.CreateCatalog(AppDomain.CurrentDomain.BaseDirectory), new WindowManager(), new EventAggregator());
        }

        protected override object GetInstance(Type service, string key)
        {
            // A null or empty key falls back to the contract name MEF derives from the type, so a
            // request by type matches exports registered by type.
            var contract = string.IsNullOrEmpty(key) ? AttributedModelServices.GetContractName(service) : key;
            var exports = _container.GetExportedValues<object>(contract).ToArray();
            // When several parts export the same contract, the first one returned wins; when none
            // do, the exception below is thrown.
            if (exports.Any())
                return exports.First();

            throw new InvalidOperationException(string.Format("Could not locate any instances of contract {0}.", contract));
        }

        protected override IEnumerable<object> GetAllInstances(Type service)
        {
            // Unlike GetInstance, this returns an empty sequence rather than throwing when nothing
            // exports the contract.
            return _container.GetExportedValues<object>(AttributedModelServices.GetContractName(service));
        }

        protected override void BuildUp(object instance)
        {
            _container.SatisfyImportsOnce(instance);
        }

        /// <summary>
        /// Because this is async void, the caller regains control at the first await and the
        /// remaining steps run later as continuations.
        /// </summary>
        protected override async void OnStartup(object sender, StartupEventArgs e)
        {
            var settings = IoC.Get<IUserSettingsProvider>();
            var windowManager = IoC.Get<IWindowManager>();

            // The saved language (none saved: the system's).
            var localization = IoC.Get<LocalizationManager>();
            var language = settings.GetAllUserSetting<LocalizationSettings>();
            // A saved object without a CurrentLanguage counts as nothing saved, so null is passed
            // and the system's language is used.
            localization.LoadSettings(language?.CurrentLanguage == null ? null : language);
            localization.SetLocalization();

            var appInfo = new AppInfo(IoC.Get<ElbeBex.Core.IAppInfo>());
            _net = new UrbNetServiceAdapter(UrbNetService.Instance);
            _host = new UrbHost(_net);
            // These exports must be in the container before the root view is composed at the end
            // of this method.
            PartComposition.AddStartExports(_container, _host, appInfo);

            var splash = windowManager.ShowSplashScreen();

            var netSettings = StartSettings.LoadNetSettings(settings, UrbNetService.Instance.GenerateSerialNumber);

            try
            {
                // The callback switches the splash to debug mode when the database is not a binary
                // image and records its compile time in the general short format.
                await UrbNetService.Instance.Load(netSettings, info =>
                {
                    splash.IsDebugMode = !info.IsBinary;
                    appInfo.UddbBuildDate = info.DbCompileTime.ToString("g");
                });
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Couldn't load the network: {0}", netSettings);
                splash.TryClose();
                windowManager.ShowError(appInfo.AppTitle, ElbeBex.View.Properties.Resources.CustomBootstrupperBase_OnStartup_ApplicationRunError, ex);
                // Shutdown raises Exit, so OnExit still disposes the host, the network and the
                // container; the return keeps the registration and shell steps from running.
                Application.Shutdown();
                return;
            }

            // The default service is registered first, followed by every INetServiceFactory that
            // the parts export.
            UrbNetService.Instance.RegisterDefaultService();
            foreach (var factory in _container.GetExportedValues<INetServiceFactory>())
                UrbNetService.Instance.RegisterService(factory);
            // The indication panels the settings section (015) saved.
            await UrbNetService.Instance.GetIndicationPanel().LoadSettings(settings.GetAllUserSetting<IndicationPanelServiceSettings>() ?? new IndicationPanelServiceSettings());
            // The devices the event journal (012) listened to.
            await ListenedDevices.Restore(settings, UrbNetService.Instance.GetEvents());

            // Init runs only after the services and saved state are in place; if UddbInfo is null,
            // UdbbInfo stays null.
            await _net.Init(CancellationToken.None);
            appInfo.UdbbInfo = _net.UddbInfo?.Version;

            DisplayRootViewFor<IShellView>();
            // The splash closes after the shell is shown, so there is no moment with no window on
            // screen.
            splash.TryClose();
        }

        protected override void OnExit(object sender, EventArgs e)
        {
            _host?.Dispose();
            // Wait blocks because OnExit is synchronous, and the network is disposed even when
            // startup failed before _host was set.
            UrbNetService.Instance.DisposeAsync().Wait();
            _container?.Dispose();
        }

        protected override void OnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // The exception is only logged; e.Handled is not set, so its default handling still
            // applies.
            Logger.Error(e.Exception, "Unhandled exception");
        }
    }
}
