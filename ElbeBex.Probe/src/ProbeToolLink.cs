/*
 * Adds a tools-menu entry that opens an empty probe window. The entry stays executable, while its
 * availability follows the probe permission: it is recomputed on every user change and once at
 * construction.
 */
using System;
using System.ComponentModel.Composition;
using System.Reactive.Linq;
using System.Windows;
using Caliburn.Micro;
using ElbeBex.Core;
using ElbeBex.View;
using Net.Services;

namespace ElbeBex.Probe
{
    [Export(typeof(IToolLink))]
    public class ProbeToolLink : BaseToolLinkViewModel
    {
        private readonly IWindowManager _windowManager;
        private readonly IAuthService _authService;
        private readonly IUrbHost _host;

        [ImportingConstructor]
        public ProbeToolLink(IWindowManager windowManager, IAuthService authService)
        {
            _windowManager = windowManager;
            _authService = authService;
            this.DisplayName = ProbeRS.ProbeDeviceLink_ProbeDeviceLink_DisplayName; 
            ResourceLoader.EnsureResourcesLoaded();
            Icon = Application.Current.Resources["heart-pulse"];
            CanExecute = true;
            // The subscription keeps IsAvalable in step with whichever user is logged in. The
            // direct call sets it before any change arrives.
            _authService.OnUserChanged.Subscribe(_ => UpdateCanExecute());
            UpdateCanExecute();
        }

        private void UpdateCanExecute()
        {
            IsAvalable = _authService.Accept(OpenProbePermission.ID);
        }

        public override void Execute()
        {
            // ProbeWindowViewModel is exported as NonShared, so each call gets a new window with
            // no devices added.
            var wnd = IoC.Get<ProbeWindowViewModel>();
            _windowManager.ShowWindow(wnd);
        }
    }
}
