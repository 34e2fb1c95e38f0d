/*
 * Device-browser entry, exported as a shared MEF part, that opens the control center for matching
 * devices. It is offered only when the current user holds the open permission and the device's
 * vendor id equals 0x1050. Executing it shows a new window model and then initializes that model
 * with the device's virtual path on a long-running background task.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using Caliburn.Micro;
using CommonKit;
using Net.Services;
using ElbeBex.Core;
using ElbeBex.DeviceBrowser;
using ElbeBex.UrbNet;
using DeviceInfo = ElbeBex.UrbNet.DeviceInfo;

namespace ElbeBex.Mds
{
	[Export(typeof (IDeviceAppLink))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	public class MdsDeviceLink : IDeviceAppLink
	{
		#region Readonly
		private readonly IWindowManager _windowManager;
		private readonly IAuthService _auth;
		private readonly IUrbHost _host;
		private readonly IUserSettingsProvider _settings;
		#endregion

		public DeviceAppGroup Group => DeviceAppGroup.Special;
		public object Icon { get; }
		public string Title { get; }
		public string Description { get; }
		public int OrderNumber { get; }

		#region Constructors

		[ImportingConstructor]
		public MdsDeviceLink(IWindowManager windowManager,
			IAuthService auth,
			IUrbHost host, 
			IUserSettingsProvider settings)
		{
			// Settings is not checked here and is passed as is to every window this link opens.
			if (windowManager == null)
				throw new ArgumentNullException(nameof(windowManager));
			if (auth == null)
				throw new ArgumentNullException(nameof(auth));
			if (host == null)
				throw new ArgumentNullException(nameof(host));
		    _windowManager = windowManager;
		    _auth = auth;
		    _host = host;
		    _settings = settings;
		    Title = "Центр управления";
			// Resources must be merged before the icon lookup below, or the key would not be
			// present.
			ResourceLoader.EnsureResourcesLoaded();
			Icon = Application.Current.Resources["monitor-dashboard"];
			// int.MinValue sorts before any other order number.
			OrderNumber = int.MinValue;
		}

		#endregion

		#region Methods

		public bool CheckDevice(DeviceInfo deviceInfo)
		{
			return _auth.Accept(OpenMdsRcuPermission.ID) && deviceInfo.Vid == 0x1050;
		}

		public bool CanExecute(DeviceInfo deviceInfo)
		{
			return true;
		}

		public void Execute(DeviceInfo info)
		{
			var wnd = new MdsWindowViewModel(_windowManager, _auth, _host, _settings);

			// The window is shown before Init starts, so it appears at once while Init runs on a
			// long-running task away from the UI thread.
			_windowManager.ShowWindow(wnd);

			System.Threading.Tasks.Task.Factory.StartNew(() => wnd.Init(info.VirtualPath), System.Threading.Tasks.TaskCreationOptions.LongRunning);
		}

		#endregion
	}
}
