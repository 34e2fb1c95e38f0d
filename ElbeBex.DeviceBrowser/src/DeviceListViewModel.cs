/*
 * Keeps a list of device view models in step with the device map service, and handles its add,
 * remove and update events on the dispatcher thread. Construction first subscribes to those events
 * and then loads the current device set. Filtering, grouping and sorting all go through the
 * default collection view of Items, so any control bound to Items sees them. Selection changes and
 * view change requests are published through two subjects. Closing the model disposes the event
 * subscription and the selection subject.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Caliburn.Micro;
using ElbeBex.Core;
using ElbeBex.UrbNet;

namespace ElbeBex.DeviceBrowser
{
	[Export(typeof(DeviceListViewModel))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class DeviceListViewModel : Conductor<IDeviceViewModel>.Collection.OneActive, IDeviceListViewModel
	{
		private readonly IDeviceMapService _mapService;
		private IDeviceViewModel _selectedDevice;
		private bool _isRefreshing;
		private bool _isContainAnyDevices;
		private readonly IDisposable _deviceSubscribe;
		private readonly Subject<IDeviceViewModel> _onSelectionChanged = new Subject<IDeviceViewModel>();
		private readonly Subject<DeviceViewChangedEvent> _onViewChanged = new Subject<DeviceViewChangedEvent>();
		private bool _isViewAll = true;
		private bool _isFilterBeacons;
		private bool _isGroupBeacons;
		private SelectionMode _selectionMode;
		/// <summary>
		/// Set in OnViewLoaded and read only by GetSelectedItems. It stays null until the view has
		/// loaded.
		/// </summary>
		private DeviceListView _view;

		public DeviceListViewModel()
		{
			_mapService = UrbNetService.Instance.CreateService<IDeviceMapService>();
			// ObserveOnDispatcher binds to the dispatcher current at subscription time, so the
			// constructor must run on the UI thread for Items to be changed there.
			_deviceSubscribe = _mapService.OnDeviceMapChanged
				.ObserveOnDispatcher()
				.Subscribe(OnEvent);

			// Runs after the subscription exists, so events that arrive while the snapshot is
			// being fetched are not lost.
			UpdateExistDevices();
		}

		public void ChangeView(object sender, MouseEventArgs e)
		{
			// Clearing the selection first means OnSelectionChanged subscribers receive null
			// before the view change event is raised.
			SelectedDevice = null;
			_onViewChanged.OnNext(new DeviceViewChangedEvent());
		}

		public SelectionMode SelectionMode
		{
			get
			{
				return _selectionMode;
			}
			set
			{
				if (value == _selectionMode)
					return;
				_selectionMode = value;
				NotifyOfPropertyChange(() => SelectionMode);
			}
		}

		private void OnEvent(DeviceMapEvent deviceMapEvent)
		{
			switch (deviceMapEvent.Type)
			{
				case DeviceMapEventType.AddDevice:
					AddDevice(deviceMapEvent.NewInfo);
					break;
				case DeviceMapEventType.RemoveDevice:
					RemoveDevice(deviceMapEvent.OldInfo);
					break;
				case DeviceMapEventType.InfoUpdated:
					UpdateDevice(deviceMapEvent.OldInfo, deviceMapEvent.NewInfo);
					break;
				default:
					// Any event type other than add, remove or update throws here on the
					// dispatcher.
					throw new ArgumentOutOfRangeException();
			}
		}

		public void SetFilter(Func<DeviceInfo, bool> filter)
		{
			// This is the same default view that the bound control uses, so setting Filter here
			// changes what the list shows.
			var view = CollectionViewSource.GetDefaultView(Items);
			if (view != null && view.CanFilter)
			{
				if (filter != null)
				{
					// The predicate receives each item's DeviceInfo. Every item is cast to
					// DeviceViewModel.
					view.Filter = o => filter.Invoke(((DeviceViewModel)o).Info);
				}
				else
				{
					view.Filter = null;
				}
			}
		}

		private void AddDevice(DeviceInfo info)
		{
			var deviceViewModel = new DeviceViewModel();
			deviceViewModel.UpdateInfo(info, Items);

			Items.Add(deviceViewModel);
		}

		public bool IsViewAll
		{
			get
			{
				return _isViewAll;
			}
			set
			{
				if (value == _isViewAll)
					return;
				_isViewAll = value;
				NotifyOfPropertyChange(() => IsViewAll);
			}
		}

		public void ViewAll()
		{
			IsViewAll = true;
			IsFilterBeacons = false;
			// ViewAll installs a filter that accepts everything, not a null filter.
			SetFilter(_ => true);
		}

		public bool IsFilterBeacons
		{
			get
			{
				return _isFilterBeacons;
			}
			set
			{
				if (value == _isFilterBeacons)
					return;
				_isFilterBeacons = value;
				NotifyOfPropertyChange(() => IsFilterBeacons);
			}
		}

		public void FilterBeacons()
		{
			IsFilterBeacons = true;
			IsViewAll = false;
			// Keeps only devices whose ImplementIfc lists "RCU_C", compared without regard to
			// case.
			SetFilter(a => a.ImplementIfc.Contains("RCU_C", StringComparer.InvariantCultureIgnoreCase));
		}

		public bool IsGroupBeacons
		{
			get
			{
				return _isGroupBeacons;
			}
			set
			{
				if (value == _isGroupBeacons)
					return;
				_isGroupBeacons = value;
				NotifyOfPropertyChange(() => IsGroupBeacons);
			}
		}

		public void GroupBeacons()
		{
			// Each call flips the flag. When the flag is on, items are grouped by their Group
			// property; when it is off, all group descriptions are removed.
			IsGroupBeacons = !IsGroupBeacons;
			var view = CollectionViewSource.GetDefaultView(Items);
			if (view != null)
			{
				if (view.CanGroup)
				{
					if (IsGroupBeacons)
					{
						view.GroupDescriptions.Add(new PropertyGroupDescription("Group"));
					}
					else
					{
						view.GroupDescriptions.Clear();
					}
				}
			}
		}

		protected override void OnViewLoaded(object view)
		{
			var defaultView = CollectionViewSource.GetDefaultView(Items);
			if (defaultView != null)
			{
				// IsEmpty reflects the filtered view. So when a filter hides every device this
				// becomes false, and it is only recomputed on a collection change.
				defaultView.CollectionChanged += (s, a) => IsContainAnyDevices = !defaultView.IsEmpty;
				defaultView.SortDescriptions.Add(new SortDescription("VirtualPath", ListSortDirection.Ascending));
			}

			_view = view as DeviceListView;
			base.OnViewLoaded(view);
		}

		public bool IsContainAnyDevices
		{
			get
			{
				return _isContainAnyDevices;
			}
			set
			{
				if (value.Equals(_isContainAnyDevices))
					return;
				_isContainAnyDevices = value;
				NotifyOfPropertyChange(() => IsContainAnyDevices);
			}
		}

		private void RemoveDevice(DeviceInfo info)
		{
			if (info == null)
				return;

			// Matches by DeviceInfo.Equals. An info with no matching item removes nothing.
			var deviceViewModel = Items.FirstOrDefault(a => a.Info.Equals(info));
			if (deviceViewModel != null)
				Items.Remove(deviceViewModel);

			// Clears the selection once the list becomes empty.
			if (Items.Count == 0)
				SelectedDevice = null;
		}

		private void UpdateDevice(DeviceInfo oldInfo, DeviceInfo info)
		{
			if (oldInfo == null || info == null)
				return;

			// The device is looked up by its old info. If no item holds that info, the update is
			// ignored.
			var device = (DeviceViewModel)Items.FirstOrDefault(a => a.Info.Equals(oldInfo));
			device?.UpdateInfo(info, Items);
			if (_selectedDevice == null)
				return;
			// The selection is announced again even though the reference has not changed, so
			// listeners read the new info. This happens for any device update while something is
			// selected.
			NotifyOfPropertyChange(() => SelectedDevice);
			_onSelectionChanged.OnNext(_selectedDevice);

			if (IsGroupBeacons)
			{
				// Calling it twice turns grouping off and then on again, which rebuilds the group
				// description so changed Group values are regrouped.
				GroupBeacons();
				GroupBeacons();
			}
		}

		private async void UpdateExistDevices()
		{
			// The clear comes before the await, so devices that events add in the meantime are
			// kept and the snapshot adds only the ones not yet listed.
			Items.Clear();
			// The await resumes on the UI context, so Items is changed on the same thread as the
			// event handlers.
			var s = await _mapService.GetDevices();
			foreach (var o in s)
			{
				if (!Items.Any(a => a.Info.Equals(o)))
					AddDevice(o);
			}
		}

		public async void RefreshDevices()
		{
			// IsRefreshing is true only while the service refresh runs. Failures are logged and
			// not rethrown, and the finally block always resets the flag.
			IsRefreshing = true;
			try
			{
				await _mapService.RefeshDevices();
			}
			catch (Exception ex)
			{
				NLog.LogManager.GetCurrentClassLogger().Error(ex);
			}
			finally
			{
				IsRefreshing = false;
			}
		}

		public IDeviceViewModel SelectedDevice
		{
			get
			{
				return _selectedDevice;
			}
			set
			{
				// The equality guard stops repeated notifications when the same device is selected
				// again.
				if (Equals(value, _selectedDevice))
					return;
				_selectedDevice = value;
				NotifyOfPropertyChange(() => SelectedDevice);
				_onSelectionChanged.OnNext(_selectedDevice);
			}
		}

		public IObservable<IDeviceViewModel> OnSelectionChanged
		{
			get
			{
				return _onSelectionChanged;
			}
		}

		public IObservable<DeviceViewChangedEvent> OnViewChanged
		{
			get
			{
				return _onViewChanged;
			}
		}

		public bool IsRefreshing
		{
			get { return _isRefreshing; }
			set
			{
				if (value.Equals(_isRefreshing))
					return;
				_isRefreshing = value;
				NotifyOfPropertyChange(() => IsRefreshing);
			}
		}

		public System.Collections.Generic.IEnumerable<IDeviceViewModel> SelectedDevices
		{
			get
			{
				return GetSelectedItems();
			}
		}

		private System.Collections.Generic.IEnumerable<IDeviceViewModel> GetSelectedItems()
		{
			// Enumeration is lazy: it reads the control's selection at enumeration time, and
			// yields nothing before the view has loaded.
			if (_view == null)
				yield break;

			foreach (var item in _view.Items.SelectedItems.Cast<IDeviceViewModel>())
			{
				yield return item;
			}
		}

		protected override void OnDeactivate(bool close)
		{
			if (close)
			{
				// Only a close releases the subscription and the selection subject; a plain
				// deactivation keeps both.
				_deviceSubscribe.Dispose();
				_onSelectionChanged.Dispose();
			}

			base.OnDeactivate(close);
		}
	}
}
