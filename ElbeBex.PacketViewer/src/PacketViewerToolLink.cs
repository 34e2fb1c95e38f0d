/*
 * Tool link that opens the packet tracing window. Availability follows the auth service's answer
 * for the packet viewer permission, checked at construction and again whenever the user changes.
 * Execute resolves a PacketTraceViewModel from IoC and shows it.
 */
using System;
using System.ComponentModel.Composition;
using Caliburn.Micro;
using ElbeBex.Core;
using ElbeBex.View;

namespace ElbeBex.PacketViewer
{
    [Export(typeof(IToolLink))]
    public class PacketViewerToolLink : BaseToolLinkViewModel
    {
        private readonly IWindowManager _windowManager;
        private readonly IAuthService _authService;

        [ImportingConstructor]
        public PacketViewerToolLink(IWindowManager windowManager, IAuthService authService)
        {
            _windowManager = windowManager;
            _authService = authService;
            DisplayName = RS.PacketViewerToolLink_PacketViewerToolLink_PacketTracing;
            CanExecute = true;

            // The icon dictionary must be merged before FindResource is called, because
            // FindResource throws when the key is missing.
            ResourceLoader.EnsureResourcesLoaded();
            Icon = System.Windows.Application.Current.FindResource("upload-network");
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
            var vm = IoC.Get<PacketTraceViewModel>();
            _windowManager.ShowWindow(vm);
        }
    }
}
