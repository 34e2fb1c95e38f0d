/*
 * Wraps one device application link for display and launch. The constructor copies the link's
 * title, description and icon, and picks an accent brush from its group. Update must receive a
 * non-null device before Execute does anything. It stores the device, decides visibility through
 * the link's CheckDevice and, for visible devices only, CanExecute. Execute logs the start with
 * the user name, the device path and the display name, then hands the stored device to the link.
 */
using System;
using System.Windows.Media;
using Caliburn.Micro;
using Net.Services.Trace;
using ElbeBex.Core;
using ElbeBex.UrbNet;

namespace ElbeBex.DeviceBrowser
{
	public class DeviceAppLinkViewModel : PropertyChangedBase, IHaveDisplayName
	{
		private readonly IDeviceAppLink _app;
        private readonly TormenoTracer _tracer;
		private readonly IAuthService _auth;
		private object _icon;
		private string _displayName;
		private string _description;
		private bool _isVisible;
		private bool _canExecute;
		private DeviceInfo _device;
		private Brush _accentColor;
		/// <summary>
		/// Brush caches filled lazily by ConvertToColor; since the constructor calls it once, only
		/// the brush matching the group is created per instance.
		/// </summary>
		private Brush _baseBrush;
		private Brush _systemBrush;
		private Brush _otherBrush;

		/// <summary>
		/// No argument is checked; a null app throws when its Title is read.
		/// </summary>
		public DeviceAppLinkViewModel(IDeviceAppLink app, TormenoTracer tracer, IAuthService auth)
		{
			this._app = app;
            this._tracer = tracer;
		    this._auth = auth;

			DisplayName = app.Title;
			Description = app.Description;
			Icon = app.Icon;

			AccentColor = ConvertToColor(app.Group);
		}

		/// <summary>
		/// Each group maps to one of three accent brushes (operation, system, other tools). A value
		/// outside the enum throws ArgumentOutOfRangeException.
		/// </summary>
		private Brush ConvertToColor(DeviceAppGroup gr)
		{
			switch (gr)
			{
				case DeviceAppGroup.Base:
				case DeviceAppGroup.Maintenance:
				case DeviceAppGroup.Tools:
				case DeviceAppGroup.Special:
                    return _baseBrush ?? (_baseBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#00838F")));
				case DeviceAppGroup.System:
				case DeviceAppGroup.Hardware:
				case DeviceAppGroup.Devices:
				case DeviceAppGroup.Settings:
				case DeviceAppGroup.Options:
				case DeviceAppGroup.Service:
                    return _systemBrush ?? (_systemBrush = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#607D8B")));
				case DeviceAppGroup.Other:
				case DeviceAppGroup.UrbEditors:
				case DeviceAppGroup.DebugTools:
                    return _otherBrush ?? (_otherBrush = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#757575")));
				default:
					throw new ArgumentOutOfRangeException(nameof(gr), gr, null);
			}
		}

        /// <summary>
        /// Parameterless form for design-time data: the link, tracer and auth fields stay null, and
        /// the display properties are set through their setters.
        /// </summary>
        internal DeviceAppLinkViewModel() { }

	    public Brush AccentColor
		{
			get { return _accentColor; }
			set
			{
				if (Equals(value, _accentColor)) return;
				_accentColor = value;
				NotifyOfPropertyChange(() => AccentColor);
			}
		}

		public object Icon
		{
			get { return _icon; }
			set
			{
				if (Equals(value, _icon)) return;
				_icon = value;
				NotifyOfPropertyChange(() => Icon);
			}
		}

		public string DisplayName
		{
			get { return _displayName; }
			set
			{
				if (value == _displayName) return;
				_displayName = value;
				NotifyOfPropertyChange(() => DisplayName);
			}
		}

		public string Description
		{
			get { return _description; }
			set
			{
				if (value == _description) return;
				_description = value;
				NotifyOfPropertyChange(() => Description);
			}
		}

		public bool IsVisible
		{
			get { return _isVisible; }
			set
			{
                if (value.Equals(_isVisible)) return;
                _isVisible = value;
                NotifyOfPropertyChange(() => IsVisible);
			}
		}

		public bool CanExecute
		{
			get { return _canExecute; }
			set
			{
                if (value.Equals(_canExecute)) return;
                _canExecute = value;
                NotifyOfPropertyChange(() => CanExecute);
			}
		}

		public void Execute()
		{
			// Nothing is launched until Update has stored a device.
			if (_device == null)
				return;

		    _tracer.PluginStart(_auth.GetUserName(), _device.VirtualPath, DisplayName);
			_app.Execute(_device);
		}

		public void Update(DeviceInfo device)
		{
			if (device == null)
			{
			    // The previously stored device is kept, so a later Execute still targets it.
			    IsVisible = false;
				return;
			}
			_device = device;
			IsVisible = _app.CheckDevice(device);
		    // For hidden links CanExecute is not recomputed and keeps its last value.
		    if (IsVisible == false)
		        return;
			CanExecute = _app.CanExecute(device);
		}
	}
}
