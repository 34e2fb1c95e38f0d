/*
 * Builds the panel of application links for the selected device from every IDeviceAppLink exported
 * through MEF. It also declares the permission that gates the version field of the common panel.
 * Links are ordered by group value first, then by OrderNumber within each group; for example
 * (X,2), (X,1), (Y,0), with X below Y, become (X,1), (X,2), (Y,0). Update passes the device to
 * each link.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Caliburn.Micro;
using Net.Services;
using Net.Services.Trace;
using ElbeBex.Core;
using ElbeBex.Core.Extentions;
using ElbeBex.UrbNet;
using RS = ElbeBex.DeviceBrowser.Properties.Resources;
using DeviceInfo = ElbeBex.UrbNet.DeviceInfo;

namespace ElbeBex.DeviceBrowser
{
	[Export(typeof (IDeviceInfoPanel))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class DeviceAppPanelViewModel : Screen, IDeviceInfoPanel
	{
		[ImportingConstructor]
		public DeviceAppPanelViewModel([ImportMany] IEnumerable<IDeviceAppLink> links, IUrbHost host, IAuthService auth)
		{
			DeviceApps = new BindableCollection<DeviceAppLinkViewModel>();
		    var collection = links
		        .GroupBy(a => a.Group)
		        .OrderBy(a => a.Key)
		        .SelectMany(a => a.OrderBy(app => app.OrderNumber))
		        .Select(a => new DeviceAppLinkViewModel(a, TracerFactory.GetTracerTormeno(host), auth));
			DeviceApps.AddRange(collection);
			DisplayName = RS.DeviceAppPanelViewModel_DisplayName;
		}

		public BindableCollection<DeviceAppLinkViewModel> DeviceApps { get; private set; }

		public int OrderNumber { get; private set; }

		public void Update(DeviceInfo device)
		{
            DeviceApps.ForEach(a => a.Update(device));
		}

		public void Activate() { }

		public void Deactivate() { }
	}

	[Export(typeof(UserPermission))]
	public class CommonPanelVersionUserPermission : UserPermission 
	{
	    /// <summary>
	    /// The permission's name is its class name, and CommonPanelViewModel checks this ID.
	    /// </summary>
	    public const string ID = nameof(CommonPanelVersionUserPermission);

	    public CommonPanelVersionUserPermission()
	    {
            Name = ID;
            DisplayName = RS.CommonPanelVersionUserPermission_CommonPanelVersionUserPermission_DisplayName;
	    }
	}
}
