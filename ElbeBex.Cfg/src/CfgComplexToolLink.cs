/*
 * Exposes a tool link that opens the complex configuration editor in its own window, resolving the
 * window model from the IoC container on each execution. Availability follows the current user's
 * rights, re-checked whenever the auth service reports a user change.
 */
using System;
using Caliburn.Micro;
using ElbeBex.Core;
using ElbeBex.View;
using System.ComponentModel.Composition;
using System.Windows;

namespace ElbeBex.Cfg
{
    [Export(typeof(IToolLink))]
    public class CfgComplexToolLink : BaseToolLinkViewModel
    {

        readonly IWindowManager _windowManager;
        readonly IAuthService _authService;

        [ImportingConstructor]
        public CfgComplexToolLink(IWindowManager windowManager, IAuthService authService)
        {
            _windowManager = windowManager;
            _authService = authService;

            DisplayName = RS.CfgComplexToolLink_CfgComplexToolLink_DisplayName;
            CanExecute = true;
            // Image resources are loaded first so the appbar_cogs lookup below can find its entry.
            ImageResourceLoader.EnsureImageLoaded();
            Icon = Application.Current.Resources["appbar_cogs"];

            // The direct call below sets IsAvalable for the current user without waiting for a
            // change notification.
            _authService.OnUserChanged.Subscribe(_ => { UpdateCanExecute(); });
            UpdateCanExecute();

        }

        private void UpdateCanExecute()
        {
            IsAvalable = _authService.Accept("OpenCfgEditorPermission");
        }

        public override void Execute()
        {
            var complexWindow = IoC.Get<CfgComplexWindowViewModel>();
            _windowManager.ShowWindow(complexWindow);
        }
    }
}
