/*
 * Exports through MEF a tool link that opens the sampler window. Its availability follows the
 * current user's permission: the constructor computes it once, then recomputes it each time the
 * auth service reports a user change.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel;
using System.Windows;
using Caliburn.Micro;
using ElbeBex.Core;
using ElbeBex.View;

namespace ElbeBex.Sampler
{
    [Export(typeof(IToolLink))]
    public class SamplerToolLink : BaseToolLinkViewModel
    {
        private readonly IWindowManager _windowManager;
        private readonly IAuthService _authService;

        [ImportingConstructor]
        public SamplerToolLink(IWindowManager windowManager, IAuthService authService)
        {
            _windowManager = windowManager;
            _authService = authService;

            DisplayName = "Графический анализ данных";
            CanExecute = true;
            Icon = Application.Current.Resources["micro-sd"];

            // Re-evaluates availability on every user change, so it is not fixed at the value
            // computed during construction.
            _authService.OnUserChanged.Subscribe(_ => UpdateCanExecute());

            UpdateCanExecute();
        }

        private void UpdateCanExecute()
        {
            IsAvalable = _authService.Accept(SamplerPermission.ID);
        }

        public override void Execute()
        {
            // Each call shows a new window with a freshly built view model, whose constructor
            // blocks while it fills the database.
            IoC.Get<IWindowManager>().ShowWindow(new SamplerWindowViewModel());
        }
    }
}
