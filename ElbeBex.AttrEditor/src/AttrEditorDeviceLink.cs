/*
 * Offers the attribute editor as a service-group action for a device in the device browser,
 * exported as one shared instance. The constructor loads image resources and takes its title and
 * icon from application resources. CheckDevice shows the action only to users holding
 * OpenAttrEditorPermission, while CanExecute accepts any device. Execute opens a new editor window
 * and then loads that device into it.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Caliburn.Micro;
using ElbeBex.Core;
using ElbeBex.DeviceBrowser;
using ElbeBex.UrbNet;
using ElbeBex.View;
using static ElbeBex.AttrEditor.RS;

namespace ElbeBex.AttrEditor
{
	[Export(typeof(IDeviceAppLink))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	public class AttrEditorDeviceLink : IDeviceAppLink
	{
		private readonly IWindowManager _windowManager;
		private readonly IAuthService _userManager;

		public DeviceAppGroup Group { get; } = DeviceAppGroup.Service;

		[ImportingConstructor]
		public AttrEditorDeviceLink(IWindowManager windowManager, IAuthService userManager)
		{
			ImageResourceLoader.EnsureImageLoaded();
			_windowManager = windowManager;
			_userManager = userManager;
			Title = AttrEditorDeviceLink_AttrEditorDeviceLink_Title;
			Icon = System.Windows.Application.Current.Resources["appbar_controller_xbox"];
		}

		public object Icon { get; private set; }

		public string Title { get; private set; }

		public string Description { get; private set; }

		public int OrderNumber { get; private set; }

		public async void Execute(DeviceInfo info)
		{
			try
			{
				var wnd = IoC.Get<AttrEditorWindowViewModel>();
				_windowManager.ShowWindow(wnd);
				// Init runs on a pool thread after the window is shown. Because Init returns void,
				// this task completes at Init's first await, and later errors inside Init are
				// handled by Init itself rather than by this catch.
				await Task.Factory.StartNew(() => wnd.Init(info)).ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				_windowManager.ShowError(AttrEditorDeviceLink_Execute_Caption, AttrEditorDeviceLink_Execute_Message, ex);
			}
		}

		public bool CanExecute(DeviceInfo deviceInfo) => true;

		/// <summary>
		/// The permission ID is the key checked against the current user, whatever the device is.
		/// </summary>
		public bool CheckDevice(DeviceInfo deviceInfo) => _userManager.Accept(OpenAttrEditorPermission.ID);
	}
}
