/*
 * Provides a MEF-exported tool link that opens the DmRcu window from the host. The constructor
 * loads shared resources, sets the icon on the UI thread and subscribes to user changes. Each
 * change reruns UpdateCanExecute, and the first run happens straight away. Dispose ends that
 * subscription.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using Caliburn.Micro;
using Net.Services;
using ElbeBex.Core;
using ElbeBex.DmRcu;
using ElbeBex.View;

namespace ElbeBex.DmRcu
{
    [Export(typeof(IToolLink))]
    public class DmRcuToolLink : BaseToolLinkViewModel, IDisposable
    {
        #region Private fields

        private readonly IWindowManager _windowManager;
        private readonly IAuthService _authService;
        private readonly IUrbHost _host;
        private readonly IDisposable _userChangedSubscription;

        #endregion

        #region Ctor

        /// <inheritdoc />
        [ImportingConstructor]
        public DmRcuToolLink(IWindowManager windowManager, IUrbHost host, IAuthService auth)
        {
            _windowManager = windowManager;
            _authService = auth;
            _host = host;
            this.DisplayName = DmsRS.DmRcuToolLink_DmRcuToolLink_ControlCenter;

            // The resources must be loaded before the dispatched lambda below reads the
            // "server-network" entry from the application resources.
            ResourceLoader.EnsureResourcesLoaded();
            // Icon reads application resources, so it is assigned through the UI thread even when
            // the container builds this object on another thread.
            Caliburn.Micro.Execute.OnUIThread(() =>
            {
                Icon = Application.Current.Resources["server-network"];
            });

            CanExecute = true;
            // The subscription is kept in a field so that Dispose can end it. Otherwise the auth
            // service would go on calling into this instance.
            _userChangedSubscription = _authService.OnUserChanged.Subscribe(_ => UpdateCanExecute());

            UpdateCanExecute();
        }

        #endregion

        #region Private methods

        private void UpdateCanExecute()
        {
            IsAvalable = false;
        }

        #endregion

        #region Overrides of BaseToolLinkViewModel

        /// <inheritdoc />
        public override async void Execute()
        {
            // Each Execute call builds a new window view model, so repeated clicks open separate
            // windows.
            var localVM = new DmRcuBaseWindowViewModel(_windowManager, _authService, _host);

            // The window is shown before Init is awaited, so it can appear before initialisation
            // has finished.
            _windowManager.ShowWindow(localVM);
            await localVM.Init("8FF");
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            // The auth service and host are shared and owned by the container; only release our own subscription.
            _userChangedSubscription?.Dispose();
        }

        #endregion
    }
}
