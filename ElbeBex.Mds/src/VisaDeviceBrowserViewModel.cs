/*
 * Lists available VISA devices and lets the user pick one. The refresh button queries
 * TektronixDriver.GetAvailableDevices again on a background task, and the list is also loaded once
 * at construction. The select button bubbles a VisaDeviceSelectedEvent with the chosen DeviceInfo.
 * During a refresh, every child that implements ICanDisable is disabled.
 */
using System.Linq;
using System.Threading.Tasks;
using ElbeBex.Mds.Drivers;
using System;
using ElbeBex.View;
using Caliburn.Micro;

namespace ElbeBex.Mds
{
	public class VisaDeviceBrowserViewModel : WidgetViewModel
	{
		private readonly ComboBoxViewModel _deviceList;

		public VisaDeviceBrowserViewModel()
		{
			DisplayName = "Список устройств";
			Width = 3;

			_deviceList = new ComboBoxViewModel
			{
				DisplayName = "Устройство"
			};

			var refreshButton = new RefreshSwitchButtonViewModel
			{
				DisplayName = ""
			};
			refreshButton.Button.DisplayName = "Обновить";
			refreshButton.Button.OnClick.Subscribe(_ => RefreshDeviceList());

			var selectButton = new SwitchButtonViewModel
			{
				DisplayName = ""
			};
			selectButton.Button.DisplayName = "Выбрать";

			selectButton.Button.OnClick.Subscribe(_ =>
			{
				// With no selection or an empty Tag, info is null and no event is raised.
				var info = (DeviceInfo)_deviceList.SelectedItem?.Tag;
				if (info == null)
					return;

				this.Buble(new VisaDeviceSelectedEvent(info));
			});

			ActivateItem(refreshButton);
			ActivateItem(_deviceList);
			ActivateItem(selectButton);
			Task.Factory.StartNew(RefreshDeviceListAsync, TaskCreationOptions.LongRunning);
		}

		private void RefreshDeviceList()
		{
			Task.Factory.StartNew(RefreshDeviceListAsync, TaskCreationOptions.LongRunning);
		}

		private async void RefreshDeviceListAsync()
		{
			SetInProgress(true);

			try
			{
				var devices = await TektronixDriver.GetAvailableDevices(null);
				// The list is cleared only after the query succeeds, so a failed refresh keeps the
				// previous entries.
				_deviceList.Items.Clear();
				_deviceList.Items.AddRange(devices.Select(a => new ComboBoxItemViewModel
				{
					DisplayName = a.Vendor + ", " + a.Model,
					Tag = a
				}));

				// The first device is preselected; with no devices, the selection becomes null.
				_deviceList.SelectedItem = _deviceList.Items.FirstOrDefault();
			}
			catch (Exception ex)
			{
				IoC.Get<IWindowManager>().ShowError("Ошибка", "Ошибка при обновлении списка устройств", ex);
			}
			finally
			{
				SetInProgress(false);
			}
		}

		private void SetInProgress(bool value)
		{
			// Only children implementing ICanDisable are toggled, and finally always re-enables
			// them.
			foreach (var i in Items)
			{
				var obj = i as ICanDisable;
				if (obj != null)
					obj.IsEnabled = !value;
			}
		}
	}
}
