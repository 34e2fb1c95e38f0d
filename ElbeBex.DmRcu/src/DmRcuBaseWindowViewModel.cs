/*
 * Backs a device control window that loads a device driver, then shows a map screen and a history
 * screen as conducted children. Init drives the whole sequence while IsBusy and StateMessage
 * report progress to the view. The two cancellation sources are shared with the children and are
 * cancelled together when the window closes through OnDeactivate and Dispose. A GoToTileByIdEvent
 * is passed down to the children and switches the window back to the map.
 */
using Caliburn.Micro;
using CommonKit; using ElbeBex.View;
using NLog;
using Net.Services;
using Net.Services.DmV4;

namespace ElbeBex.DmRcu
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using Core;

    public class DmRcuBaseWindowViewModel : ConductorActiveWithEvents<Screen>, IDisposable ,IEventHanlde<GoToTileByIdEvent>
    {
        private readonly IWindowManager _windowManager;
        private readonly IAuthService _authService;
        private IDmV4 _dm;
        private readonly IUrbHost _host;
        /// <summary>
        /// _cancel's token goes to the driver lookup and to both child constructors; the protected
        /// Cancel source below is passed only to the map's Init.
        /// </summary>
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        private string _stateMessage;
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private bool _isBusy;
        private Screen _selectedScreen;
        protected CancellationTokenSource Cancel = new CancellationTokenSource();

        public DmRcuBaseWindowViewModel(IWindowManager windowManager, IAuthService authService, IUrbHost host)
        {
            if (windowManager == null)
            {
                throw new ArgumentNullException(nameof(windowManager));
            }

            if (authService == null)
            {
                throw new ArgumentNullException(nameof(authService));
            }

            _windowManager = windowManager;
            _authService = authService;
            _host = host;
            _logger.Info("User '{0}' open DM RCU '{1}'", _authService.CurrentUser?.UserName, ProfileType);
        }


        public virtual string ProfileType { get; set; }

        /// <summary>
        /// Any exception on the way, from the title lookup to the history load, ends in the error
        /// dialog, and the finally block still clears the busy state and message.
        /// </summary>
        public async Task Init(string devicePath)
        {
            try
            {
                IsBusy = true;
                this.DisplayName = DmsRS.DmRcuBaseWindowViewModel_Init_ControlCenter.FormatWith(_host.GetMap().GetDevice(devicePath).DisplayName);
                StateMessage = DmsRS.DmRcuBaseWindowViewModel_Init_Loading;
                // The empty callback discards progress reports from the lookup. The driver must
                // exist before either child is built, since both receive it.
                _dm = await DmV4Helper.GetDmV4(_host, devicePath, _cancel.Token, (message, progress) => { });

                var map = new MapViewModel(_windowManager, _authService, _dm, _cancel.Token);
                Airport = map;
                ActivateItem(Airport);
                // The map is made the selected screen before its Init is awaited, so the view can
                // show it while it loads.
                SelectedScreen = Airport;

                await map.Init(Cancel.Token);
                // History is only created after the map has finished loading, so an exception from
                // map.Init leaves History unset.
                History = new ProblemHistoryViewModel(_windowManager, _authService, _dm, _cancel.Token);
                ActivateItem(History);
                await History.Init();
            }
            catch (Exception ex)
            {
                _windowManager.ShowExceptionInfoDialog(ex.Message, ex);
            }
            finally
            {
                StateMessage = null;
                IsBusy = false;
            }
        }

        /// <summary>The screens the window's menu lists (the map, then the history), as they are activated.</summary>
        public IObservableCollection<Screen> HamburgerItems => Items;

        public Screen Airport { get; set; }
        public ProblemHistoryViewModel History { get; set; }

        public Screen SelectedScreen
        {
            get => _selectedScreen;
            set
            {
                // The equality checks in these setters skip the change notification when the value
                // is unchanged.
                if (Equals(value, _selectedScreen))
                {
                    return;
                }

                _selectedScreen = value;
                NotifyOfPropertyChange(() => SelectedScreen);
            }
        }

        public string StateMessage
        {
            get => _stateMessage;
            set
            {
                if (value == _stateMessage)
                {
                    return;
                }

                _stateMessage = value;
                NotifyOfPropertyChange(() => StateMessage);
            }
        }

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (value == _isBusy)
                {
                    return;
                }

                _isBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }

        /// <summary>
        /// Only a closing deactivation disposes the window; a plain deactivation keeps the tokens
        /// and children alive.
        /// </summary>
        protected override async void OnDeactivate(bool close)
        {
            if (close)
            {
                Dispose();
            }

            base.OnDeactivate(close);
        }
        public void Dispose()
        {
            // Both sources are cancelled and disposed: the map was given Cancel's token, the driver
            // and the rest _cancel's. Only children that implement IWidget are disposed.
            _cancel.Cancel();
            Cancel?.Cancel();
            _cancel.Dispose();
            Cancel?.Dispose();
            foreach (var child in Items)
            {
                (child as IWidget)?.Dispose();
            }
        }

        /// <summary>
        /// Menu index 0 matches the map, which Init activates first. Execute.OnUIThread marshals
        /// the change to the UI thread because it touches a view control.
        /// </summary>
        public void Hanlde(GoToTileByIdEvent message)
        {
            base.TunnelOnlyChilds(message);
            SelectedScreen = Airport;
            Execute.OnUIThread(() => { ((DmRcuBaseWindowView)GetView()).HamburgerMenu.SelectedIndex = 0; });
        }
    }
}
