/*
 * Tool entry exported as an IToolLink that opens the trace viewer window. It takes its
 * dependencies through MEF, keeps availability in step with the current user's permission, and
 * loads an icon from application resources.
 */
using System;
using System.ComponentModel.Composition;
using Caliburn.Micro;
using ElbeBex.Core;
using ElbeBex.View;
using Net.Services;
using Net.Services.Trace;

namespace ElbeBex.TraceViewer
{
    [Export(typeof(IToolLink))]
    public class TraceViewerToolLink : BaseToolLinkViewModel
    {
        private readonly IWindowManager _windowManager;
        private readonly IAuthService _authService;
        private readonly Net.Services.IUrbHost _host;

        [ImportingConstructor]
        public TraceViewerToolLink(IWindowManager windowManager, IAuthService authService, Net.Services.IUrbHost host)
        {
            _windowManager = windowManager;
            _authService = authService;
            _host = host;

            DisplayName = Properties.Resources.TraceViewerToolLink_Display_Name_Tormeno;
            CanExecute = true;

            // Availability is worked out again whenever the signed-in user changes.
            _authService.OnUserChanged.Subscribe(_ => UpdateCanExecute());
            // Sets availability for the user present now, before any change event arrives.
            UpdateCanExecute();
 
            // Loads the resources first, because FindResource on the next line throws when the key
            // is missing.
            ResourceLoader.EnsureResourcesLoaded();

            Icon = System.Windows.Application.Current.FindResource("account-network");
            TraceHelper.GetTraceService(_host);
        }

        private void UpdateCanExecute()
        {
            // Availability follows TraceViewerPermission, while CanExecute was set to true once in
            // the constructor.
            IsAvalable = _authService.Accept(TraceViewerPermission.ID);
        }

        public override void Execute()
        {
            // The window view model is exported NonShared, so each execute gets its own view model
            // and window.
            var viewModel = IoC.Get<TraceViewerWindowViewModel>();
            _windowManager.ShowWindow(viewModel);
        }
    }
}
