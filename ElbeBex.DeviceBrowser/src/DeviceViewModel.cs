/*
 * Wraps a DeviceInfo for display in the device list and assigns each device a Group. A device
 * whose ImplementIfc lists "RCU_C" is grouped under its own InfraTitle. Any other device joins the
 * group of the listed item whose VirtualPath equals its own minus the last character, provided
 * that item lists "RCU_C". Otherwise it keeps its earlier group. The conductor members do nothing.
 */
using System.Collections;
using System.Linq;
using Caliburn.Micro;
using ElbeBex.UrbNet;
using ElbeBex.DeviceBrowser.Properties;

namespace ElbeBex.DeviceBrowser
{
	public class DeviceViewModel : PropertyChangedBase, IDeviceViewModel
	{
		/// <summary>
		/// The group used until UpdateInfo finds a matching "RCU_C" item.
		/// </summary>
		private string _group = Resources.DeviceViewModel__group_Rest;
		private string _displayName;
		private string _description;
		private DeviceInfo _info;

		public void UpdateInfo(DeviceInfo info, IObservableCollection<IDeviceViewModel> items)
		{
			if (info == null) throw new System.ArgumentNullException("info");
			// Passing the same instance again skips all updates, so changes made inside that
			// object are not picked up.
			if (_info == info)
				return;

			_info = info;
			// InfraTitle is preferred, and DisplayName is used only when InfraTitle is null.
			DisplayName = info.InfraTitle ?? info.DisplayName;
			Description = info.Description;
			if (Info.ImplementIfc.Contains("RCU_C"))
			{
				Group = info.InfraTitle;
			}
			else
			{
				var virtualPath = Info.VirtualPath.Substring(0, Info.VirtualPath.Length - 1);//remove '/' from string end of VirtualPath. Beacons send that.
				// Only items already added are searched. A device added before its parent keeps
				// its current group until UpdateInfo is called again with a new info.
				var rcu = items.FirstOrDefault(a => a.VirtualPath == virtualPath);
				if (rcu != null && rcu.Info.ImplementIfc.Contains("RCU_C"))
					Group = rcu.Info.InfraTitle;
			}
		}

		public DeviceInfo Info
		{
			get
			{
				return _info;
			}
		}

		public string Group
		{
			get
			{
				return _group;
			}
			set
			{
				if (value == _group)
					return;
				_group = value;
				NotifyOfPropertyChange(() => Group);
			}
		}

		public string Description
		{
			get
			{
				return _description;
			}
			set
			{
				if (value == _description)
					return;
				_description = value;
				NotifyOfPropertyChange(() => Description);
			}
		}

		public string VirtualPath
		{
			get
			{
				return Info?.VirtualPath;
			}
		}

		public string DisplayName
		{
			get
			{
				return _displayName;
			}
			set
			{
				if (value == _displayName)
					return;
				_displayName = value;
				NotifyOfPropertyChange(() => DisplayName);
			}
		}

		#region IConductor
		public IEnumerable GetChildren()
		{
			return null;
		}

		public void ActivateItem(object item)
		{
		}

		public void DeactivateItem(object item, bool close)
		{
		}

		public event System.EventHandler<ActivationProcessedEventArgs> ActivationProcessed;

		#endregion
	}
}
