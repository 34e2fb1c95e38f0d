/*
 * Builds a data widget for one oscilloscope with four combo boxes: channel, channel unit, coupling
 * and probe attenuation. Each box is filled from an enum or a fixed list, and the value is kept in
 * each item's Tag. When an item is selected, its value is sent to the driver on a background task
 * and then stored in _currentInfo. Unit, coupling and attenuation are applied to the channel that
 * _currentInfo holds. At construction, UpdateAsync reads the device's current settings once and
 * selects the matching items.
 */
using System.Threading.Tasks;
using System.Linq;
using System;
using ElbeBex.Mds.Drivers;
using Caliburn.Micro;

namespace ElbeBex.Mds
{
	public class GeneralDeviceDataWidgetViewModel : WidgetViewModel
	{
		readonly TektronixDriver _driver;
		/// <summary>
		/// Snapshot of the device settings. UpdateAsync fills it, and each handler updates one
		/// field after its driver call completes.
		/// </summary>
		DeviceGeneralInfoArgs _currentInfo = null;

		readonly ComboBoxViewModel _channel;
		readonly ComboBoxViewModel _channelUnit;
		readonly ComboBoxViewModel _coupling;
		readonly ComboBoxViewModel _attenFactor;

		public GeneralDeviceDataWidgetViewModel(TektronixDriver driver, DeviceInfo deviceInfo)
		{
			_driver = driver;
			DisplayName = deviceInfo.Vendor + ", " + deviceInfo.Model + ": Data";
			Width = 3;

			// channel
			_channel = new ComboBoxViewModel
			{
				DisplayName = "RruOutputChannel"
			};
			// Channel items take their display names from ChannelEnumHelper, while the other enums
			// use ToString.
			_channel.Items.AddRange(Enum.GetValues(typeof(ChannelEnum)).Cast<ChannelEnum>().Select(a => new ComboBoxItemViewModel
			{
				DisplayName = ChannelEnumHelper.GetDisplayName(a),
				Tag = a,
			}));
			_channel.OnSelected.Subscribe(_ => Task.Factory.StartNew(async () =>
			{
				await _driver.SetCurrentChannel((ChannelEnum)_.Tag);
				// The new value is stored only after the awaited driver call returns, so a
				// throwing call leaves _currentInfo unchanged.
				_currentInfo.Channel = (ChannelEnum)_.Tag;
			}, TaskCreationOptions.LongRunning));

			ActivateItem(_channel);

			// channels unit
			_channelUnit = new ComboBoxViewModel
			{
				DisplayName = "RruOutputChannel unit"
			};
			_channelUnit.Items.AddRange(Enum.GetValues(typeof(ChannelUnitEnum)).Cast<ChannelUnitEnum>().Select(a => new ComboBoxItemViewModel
			{
				DisplayName = a.ToString(),
				Tag = a
			}));
			_channelUnit.OnSelected.Subscribe(_ => Task.Factory.StartNew(async () =>
			{
				// The unit is applied to the channel last stored in _currentInfo, not to the one
				// shown in the channel box.
				await _driver.SetChannelUnit(_currentInfo.Channel, (ChannelUnitEnum)_.Tag);
				_currentInfo.ChannelUnit = (ChannelUnitEnum)_.Tag;
			}, TaskCreationOptions.LongRunning));

			ActivateItem(_channelUnit);

			// coupling
			_coupling = new ComboBoxViewModel
			{
				DisplayName = "Coupling"
			};
			_coupling.Items.AddRange(Enum.GetValues(typeof(CouplingEnum)).Cast<CouplingEnum>().Select(a => new ComboBoxItemViewModel
			{
				DisplayName = a.ToString(),
				Tag = a
			}));
			_coupling.OnSelected.Subscribe(_ => Task.Factory.StartNew(async () =>
			{
				await _driver.SetCoupling(_currentInfo.Channel, (CouplingEnum)_.Tag);
				_currentInfo.Coupling = (CouplingEnum)_.Tag;
			}, TaskCreationOptions.LongRunning));

			ActivateItem(_coupling);

			// probe atten factor
			var probeFactor = new uint[] { 1, 10, 20, 50, 100, 500, 1000 };
			_attenFactor = new ComboBoxViewModel
			{
				DisplayName = "Attenuation"
			};
			// The label gets an "X" suffix (10 gives "10X"), and the Tag stays a uint so the casts
			// on selection and in UpdateAsync match.
			_attenFactor.Items.AddRange(probeFactor.Select(a => new ComboBoxItemViewModel
			{
				DisplayName = a.ToString() + "X",
				Tag = a
			}));
			_attenFactor.OnSelected.Subscribe(_ => Task.Factory.StartNew(async () =>
			{
				await _driver.SetProbeAttenFactor(_currentInfo.Channel, (uint)_.Tag);
				_currentInfo.ProbeAttenFactor = (uint)_.Tag;
			}, TaskCreationOptions.LongRunning));

			ActivateItem(_attenFactor);

			// The initial read runs on a background task so the constructor returns before the
			// device answers.
			Task.Factory.StartNew(UpdateAsync, TaskCreationOptions.LongRunning);
		}

		/// <summary>
		/// async void: an exception from the driver read is caught here and leaves _currentInfo null.
		/// </summary>
		private async void UpdateAsync()
		{
			try
			{
				_currentInfo = await _driver.GetGeneralDeviceData();
			}
			catch (Exception)
			{
				return;
			}

			// FirstOrDefault gives null when no item matches; for example, an attenuation outside
			// the fixed list leaves that box unselected.
			_channel.SelectedItem = _channel.Items.FirstOrDefault(a => (ChannelEnum)a.Tag == _currentInfo.Channel);
			_channelUnit.SelectedItem = _channelUnit.Items.FirstOrDefault(a => (ChannelUnitEnum)a.Tag == _currentInfo.ChannelUnit);
			_coupling.SelectedItem = _coupling.Items.FirstOrDefault(a => (CouplingEnum)a.Tag == _currentInfo.Coupling);
			_attenFactor.SelectedItem = _attenFactor.Items.FirstOrDefault(a => (uint)a.Tag == _currentInfo.ProbeAttenFactor);
		}
	}
}
