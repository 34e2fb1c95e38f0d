/*
 * Tool-menu entry, exported through MEF, that opens the control center without a device. Its
 * availability follows the open permission and is checked again whenever the signed-in user
 * changes. Executing it checks the permission once more, shows a new window model and starts Init
 * with a null path on a long-running task.
 */
using System;
using Caliburn.Micro;
using Net.Services;
using ElbeBex.View;
using System.ComponentModel.Composition;
using System.Reactive;
using System.Threading.Tasks;
using System.Windows;
using ElbeBex.Core;

namespace ElbeBex.Mds
{
	[Export(typeof(IToolLink))]
	public class MdsToolLink : BaseToolLinkViewModel
	{
		#region Readonly
		private readonly IWindowManager _windowManager;
		private readonly IAuthService _authService;
		private readonly IUrbHost _host;
		private IUserSettingsProvider _settings;
		#endregion

        #region Constructors

        [ImportingConstructor]
		public MdsToolLink(IWindowManager windowManager, IAuthService auth, IUrbHost host, IUserSettingsProvider settings)
			
		{
			if (windowManager == null)
				throw new ArgumentNullException(nameof(windowManager));
			if (auth == null)
				throw new ArgumentNullException(nameof(auth));
			if (host == null)
				throw new ArgumentNullException(nameof(host));
			_windowManager = windowManager;
		    _authService = auth;
		    _host = host;
		    _settings = settings;

            DisplayName = "Центр управления АСКД";
			ResourceLoader.EnsureResourcesLoaded();
			// The icon is assigned through the UI-thread dispatcher, so the property change is
			// raised there whatever thread builds the link.
			Caliburn.Micro.Execute.OnUIThread(() => Icon = Application.Current.Resources["monitor-dashboard"]);
			CanExecute = true;

			_authService.OnUserChanged.Subscribe(_ => UpdateCanExecute());
			// Called once directly so availability is correct before the first user change
			// arrives.
			UpdateCanExecute();
		}

		#endregion

		#region Methods

		private void UpdateCanExecute()
		{
			IsAvalable = _authService.Accept(OpenMdsRcuPermission.ID);
		}

		public override void Execute()
		{
			if (!_authService.Accept(OpenMdsRcuPermission.ID))
				return;

			var wnd = new MdsWindowViewModel(_windowManager, _authService, _host, _settings);

			_windowManager.ShowWindow(wnd);

            Task.Factory.StartNew(() => wnd.Init(null), TaskCreationOptions.LongRunning);
		}

		#endregion
	}
}
