/*
 * Main control-centre window. On Init it asks for the user's print settings, opens the device at
 * the given path, builds the menu screens around that device and initializes them; on close it
 * saves the settings and releases everything. Init drives this sequence, CreateDriver fills Items
 * and selects the first screen, and Dispose undoes both, with the shared cancellation source
 * stopping any initialization still running. IsBusy and StateMessage report progress while Init
 * runs.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using CommonKit;
using NLog;
using ElbeBex.View;
using Net.Services;
using Net.Services.Mds;
using ElbeBex.Core;
using ElbeBex.Mds.Drivers;
using ElbeBex.Mds.ManualMode;
using ElbeBex.Mds.Wizard;

namespace ElbeBex.Mds
{
    public class MdsWindowViewModel : HamburgerWindowViewModel
    {
        private readonly IWindowManager _windowManager;
        private readonly IAuthService _authService;
        private readonly IUrbHost _host;
        private readonly IUserSettingsProvider _settings;

        private IAscd _driver;

        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// One source for the whole window lifetime; its token goes to the driver and to every
        /// screen's Init, and Dispose cancels it.
        /// </summary>
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        private bool _isBusy;
        private string _stateMessage;
        private bool _isDisabledSplashScreen;
        private IScreen _selectedScreen;
	    private PrintConfig _printConfig;

	    public MdsWindowViewModel(IWindowManager windowManager
            , IAuthService authService
            , IUrbHost host
            , IUserSettingsProvider settings)
        {
            _windowManager = windowManager;
            _authService = authService;
            _host = host;
            _settings = settings;
            DisplayName = "Центр управления";
        }

        /// <summary>
        /// async void, so exceptions never reach the caller; they are caught here and shown as an
        /// error dialog, and the finally block clears the busy state even after the early return on
        /// a cancelled dialog.
        /// </summary>
        public async void Init(string devicePath)
        {
            try
            {
                // The busy state is raised only when the splash screen is not disabled.
                IsBusy = !IsDisabledSplashScreen;

                _printConfig = _settings?.GetAllUserSetting<PrintConfig>() ?? new PrintConfig();
                var vm = new UserConfigViewModel();
                vm.LoadFrom(_printConfig);
                // The same dialog model is shown again until the saved config has a user name, so
                // confirming with an empty name brings the dialog back; cancelling or closing it
                // closes this window and ends Init.
                do
                {
                    bool? result = null;
                    Execute.OnUIThread(() =>
                    {
                        result = IoC.Get<IWindowManager>().ShowDialog(vm);
                        return;
                    });
                    if (result == null || result.Value == false)
                    {
                        Execute.OnUIThread(() =>
                        {
                            TryClose(true);
                            return;
                        });
                        return;
                    }

                    vm.SaveTo(_printConfig);
                } while (string.IsNullOrEmpty(_printConfig.UserName));
                // Settings are persisted only after a user name has been confirmed.
                _settings?.SetAllUserSetting(_printConfig);

                StateMessage = "Загрузка параметров";
                _driver = await CreateDriver(devicePath, _cancel.Token);

                // Must run after CreateDriver, because the screens exist only once it has added
                // them; every screen implementing IInitable starts its Init at the same time and
                // all are awaited together.
                await Task.WhenAll(Items.Select(a => a as IInitable).IgnoreNulls().Select(a => a.Init(_cancel.Token)));
            }
            catch (Exception e)
            {
                _windowManager.ShowError("Ошибка инициализации", e.Message, e);
            }
            finally
            {
                StateMessage = null;
                IsBusy = false;
            }
        }

        /// <summary>
        /// Opens the device first, then builds the screens of the hamburger menu around it (wizard,
        /// manual mode, expert panel, generator and oscilloscope panels) and selects the first one.
        /// </summary>
        private async Task<IAscd> CreateDriver(string devicePath, CancellationToken cancelToken)
        {
            var driver = new Ascd(_host);
            await driver.Init(devicePath, cancelToken);

            Items.AddRange(new IScreen[]
            {
                new TestWizardViewModel(new AscdComplexService(_host, driver), _host, _printConfig),
                new ManualModeWindowViewModel(driver
				    , _windowManager
                    , _settings, _host.IoC.Resolve<IUddbNetService>().DeviceLibrary)
                    ,
                new ExpertViewModel(driver, _host.IoC.Resolve<IUddbNetService>()),
                new GeneratorWidgetPanelViewModel(_host, _host.IoC.Resolve<IUddbNetService>()),
                new OscilloscopeWidgetPanelViewModel(),
            });
            // The wizard is first in the list, so it is the screen selected initially.
            SelectedScreen = Items.FirstOrDefault();
            return driver;
        }
        public IScreen SelectedScreen
        {
            get { return _selectedScreen; }
            set
            {
                // The equality check keeps a repeated assignment from deactivating and
                // reactivating the same screen; only screens implementing IActivatable are
                // notified.
                if (Equals(value, _selectedScreen)) return;
	            (_selectedScreen as IActivatable)?.Deactivate();
                _selectedScreen = value;
	            (_selectedScreen as IActivatable)?.Activate();
				NotifyOfPropertyChange(() => SelectedScreen);
            }
        }

        public bool IsDisabledSplashScreen
        {
            get { return _isDisabledSplashScreen; }
            set
            {
                if (value == _isDisabledSplashScreen) return;
                _isDisabledSplashScreen = value;
                NotifyOfPropertyChange(() => IsDisabledSplashScreen);
            }
        }

        public string StateMessage
        {
            get { return _stateMessage; }
            set
            {
                if (value == _stateMessage) return;
                _stateMessage = value;
                NotifyOfPropertyChange(() => StateMessage);
            }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (value == _isBusy) return;
                _isBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }

        public void Dispose()
        {
	        // Settings are saved before anything is torn down, so they are kept even if disposing
	        // a screen or the driver throws.
	        _settings?.SetAllUserSetting(_printConfig);

			_cancel.Cancel();
            _cancel?.Dispose();
            Items.Select(a => a as IDisposable).IgnoreNulls().ForEach(a => a.Dispose());
            ((IDisposable)_driver)?.Dispose();
        }
        protected override void OnDeactivate(bool close)
        {
            // Only a real close tears the window down; a deactivation without close leaves the
            // driver and the screens alive.
            if (close) Dispose();
            base.OnDeactivate(close);
        }
    }
}
