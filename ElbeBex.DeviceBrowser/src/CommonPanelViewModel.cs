/*
 * Holds the general fields shown for the selected device and is exported to MEF as an
 * IDeviceInfoPanel, with a new instance for each import. The constructor decides whether the
 * version is shown from the current user's permission, and decides again on each user change
 * notification. Update copies a device into bindable properties, which raise change notices only
 * for values that differ.
 */
using System;
using System.ComponentModel.Composition;
using Caliburn.Micro;
using ElbeBex.Core;
using ElbeBex.Core.Extentions;
using ElbeBex.UrbNet;
using RS = ElbeBex.DeviceBrowser.Properties.Resources;

namespace ElbeBex.DeviceBrowser
{
	[Export(typeof(IDeviceInfoPanel))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class CommonPanelViewModel: Screen, IDeviceInfoPanel
	{
        [ImportingConstructor]
        public CommonPanelViewModel(IAuthService auth)
        {
            if (auth == null)
                throw new System.ArgumentNullException(nameof(auth));

            // Without this subscription, visibility would stay fixed at whatever the user at
            // construction time was allowed.
            auth.OnUserChangedEx.Subscribe(_ =>
            {
                IsVersionVisible = auth.Accept(CommonPanelVersionUserPermission.ID);
            });
            IsVersionVisible = auth.Accept(CommonPanelVersionUserPermission.ID);
            DisplayName = RS.CommonPanelViewModel_DisplayName;
        }

        private DeviceInfo _info;

	    private string _version;
	    private bool _isInvalid;
	    private string _vidCid;
	    private bool _isVersionVisible;

	    /// <summary>
	    /// Stays -1, since nothing in this class assigns it after the initializer.
	    /// </summary>
	    public int OrderNumber { get; private set; } = -1;
	    public bool IsVersionVisible
	    {
	        get { return _isVersionVisible; }
	        set
	        {
	            if (value == _isVersionVisible) return;
	            _isVersionVisible = value;
	            NotifyOfPropertyChange(() => IsVersionVisible);
	        }
	    }
	    public bool IsInvalid
	    {
	        get { return _isInvalid; }
	        set
			{
			    if (value.Equals(_isInvalid)) return;
			    _isInvalid = value;
                NotifyOfPropertyChange(() => IsInvalid);
			}
	    }
		public DeviceInfo Info
		{
			get { return _info; }
			set
			{
				if (Equals(value, _info)) return;
				_info = value;
			    NotifyOfPropertyChange(() => Info);
			}
		}

		public string Version
		{
			get { return _version; }
			set
			{
				if (value == _version) return;
				_version = value;
				NotifyOfPropertyChange(() => Version);
			}
		}

		public string VidCid
		{
			get { return _vidCid; }
			set
			{
				if (value == _vidCid) return;
				_vidCid = value;
				NotifyOfPropertyChange(() => VidCid);
			}
		}

		public void Update(DeviceInfo device)
		{
			if (device == null)
			{
				Info = null;
				Version = null;
				IsInvalid = false;
				VidCid = null;
				return;
			}

			Info = device;
			// Joins the two versions with a spaced slash, so "1.4" and "2" give "1.4 / 2";
			// string.Concat turns a null part into an empty string.
			Version = string.Concat(device.SoftvareVersion, " / ",device.HardvareVersion);
		    // Only a serial of exactly "0" marks the device invalid; any other value, including
		    // null, does not.
		    IsInvalid = "0".Equals(device.SN);
		    VidCid = "{0}/{1}".FormatWith(device.Vid, device.Cid);
		}

		public void Activate(){}

		public void Deactivate(){}
	}
}
