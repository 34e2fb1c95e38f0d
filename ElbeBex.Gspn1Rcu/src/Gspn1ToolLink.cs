/*
 * Exported tool link that opens the control-center window without a device. It repeats the device
 * link's constructor checks and setup, and also recomputes its availability from the open
 * permission each time the auth service reports a user change. Execute shows a fresh window model,
 * then runs its parameterless Init on a long-running task.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using Net.Services;
using ElbeBex.Core;
using ElbeBex.View;
using IWindowManager = Caliburn.Micro.IWindowManager;

namespace ElbeBex.Gspn1Rcu
{
    [System.ComponentModel.Composition.Export(typeof(IToolLink))]
    public class Gspn1ToolLink : BaseToolLinkViewModel
    {
        private readonly IWindowManager _windowManager;
        private readonly IAuthService _auth;
        private readonly System.ComponentModel.Composition.Hosting.CompositionContainer _container;
        private readonly IUrbHost _host;
        private readonly IUserSettingsProvider _settings;

        [System.ComponentModel.Composition.ImportingConstructor]
        public Gspn1ToolLink(IWindowManager windowManager, IAuthService auth, System.ComponentModel.Composition.Hosting.CompositionContainer container, IUrbHost host, IUserSettingsProvider settings)
        {
            if (windowManager == null)
                throw new ArgumentNullException("windowManager");

            if (auth == null)
                throw new ArgumentNullException("auth");

            if (container == null)
                throw new ArgumentNullException("container");

            if (host == null)
                throw new ArgumentNullException("host");

            _windowManager = windowManager;
            _auth = auth;
            _container = container;
            _host = host;
            _settings = settings;

            DisplayName = "Центр управления ГСПН-1";

            ResourceLoader.EnsureResourcesLoaded();
            this.Icon = System.Windows.Application.Current.Resources["radioactive"];

            // Each user change re-evaluates the permission, so availability follows whoever is
            // logged in.
            _auth.OnUserChanged.Subscribe(_ =>
                                          {
                                              UpdateCanExecute();
                                          });

            OrderNumber = int.MinValue;
        }

        private void UpdateCanExecute()
        {
            // IsAvalable is true only when the current user is granted OpenGspn1RcuPermission.ID.
            IsAvalable = _auth.Accept(OpenGspn1RcuPermission.ID);
        }

        public override void Execute()
        {
            var wnd = new GspnWindowViewModel(_windowManager, _auth, _host, _settings);
            _windowManager.ShowWindow(wnd);

            // Initialization starts after ShowWindow returns and is not awaited here.
            Task.Factory.StartNew(() => wnd.Init(), TaskCreationOptions.LongRunning);
        }
    }
}
