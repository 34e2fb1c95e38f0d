/*
 * Tool link that opens the port monitoring window, gated by the same permission as packet tracing.
 * Availability is recomputed at construction and on every user change. Execute resolves a
 * PortMonitorWindowViewModel from IoC and shows it.
 */
using System;
using System.ComponentModel.Composition;
using Caliburn.Micro;
using ElbeBex.Core;
using ElbeBex.View;

namespace ElbeBex.PacketViewer
{
    [Export(typeof(IToolLink))]
    public class PortMonToolLink : BaseToolLinkViewModel
    {
        private readonly IWindowManager _windowManager;
        private readonly IAuthService _authService;

        [ImportingConstructor]
        public PortMonToolLink(IWindowManager windowManager, IAuthService authService)
        {
            _windowManager = windowManager;
            _authService = authService;
            DisplayName = RS.PortMonToolLink_PortMonToolLink_PortMonitoring;
            CanExecute = true;

            // The icon lookup depends on the merged icon dictionary, and FindResource throws when
            // the key is missing.
            ResourceLoader.EnsureResourcesLoaded();
            Icon = System.Windows.Application.Current.FindResource("chemical-weapon");
            _authService.OnUserChanged.Subscribe(_ =>
            {
                UpdateCanExecute();
            });
            UpdateCanExecute();
        }

        private void UpdateCanExecute()
        {
            IsAvalable = _authService.Accept(OpenPacketViewerPermission.ID);
        }

        public override void Execute()
        {
            var vm = IoC.Get<PortMonitorWindowViewModel>();
            _windowManager.ShowWindow(vm);
        }
    }
}
