/*
 * A screen widget that mirrors one device's echo id, echo namespace, carrier frequency and role
 * for each of three channels, and UPS flag as bindable properties. It reads these from the device
 * and writes them back. UpdateConfigAsync loads the values with _internalChanges raised, so the
 * setters don't mark the form dirty, and then publishes FfmConfigChangedEvent. A later user edit
 * sets HasChanges, which enables SaveConfig. SaveConfigAsync pushes each value, logs it and
 * reloads through UpdateConfigAsync. IsBusy is raised around each load, save and commissioning
 * run, and profiles store only the IsVisible flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Net.Services;
using NLog;
using ElbeBex.Core;
using ElbeBex.Core.Config;
using ElbeBex.Core.Profiles;
using ElbeBex.RcuV2.Annotations;
using ElbeBex.View;
using Net.Services.FFMRev2;

namespace ElbeBex.RcuV2
{
	public class FfmConfigViewModel : Screen, IWidget, ISupportProfiles, IDisposable
	{
		[NotNull]
		private readonly IFfmRev2 _ffm;
		[NotNull]
		private readonly IAuthService _authService;
		[NotNull]
		private readonly IMapService _map;
		private bool _isVisible;
		private bool _isUpsPresent;
		private int _echoId;
		private int _echoNamespace;
		private long _ch3Freq;
		private long _ch2Freq;
		private long _ch1Freq;
		private bool _canSaveConfig;
		private bool _hasChanges;
		private bool _isBusy;
		/// <summary>
		/// While true, the property setters skip setting HasChanges, so values loaded from the
		/// device during a load or save don't count as user edits. It is set and cleared only in
		/// UpdateConfigAsync and SaveConfigAsync.
		/// </summary>
		private bool _internalChanges;
		private DeviceRoleEnum _ch1Mode;
		private DeviceRoleEnum _ch2Mode;
		private DeviceRoleEnum _ch3Mode;
		private readonly Logger _logger = LogManager.GetCurrentClassLogger();
		private bool _isHightLighted;

		/// <summary>Меню экрана</summary>
		public IObservableCollection<MenuItem> Menu { get; } = new BindableCollection<MenuItem>();

		public FfmConfigViewModel([NotNull] IFfmRev2 ffm, [NotNull] IAuthService authService, [NotNull] IMapService map)
		{
			if (ffm == null) throw new ArgumentNullException(nameof(ffm));
			if (authService == null) throw new ArgumentNullException(nameof(authService));
			if (map == null) throw new ArgumentNullException(nameof(map));
			_ffm = ffm;
			_authService = authService;
			_map = map;
			DisplayName = RS.FfmConfigViewModel_FfmConfigViewModel_DisplayName;
			// Range(0, 15) yields keys 0 through 14, each labelled through the channel format
			// string.
			EchoIdList = new BindableCollection<KeyValuePair<int, string>>(Enumerable.Range(0, 15).Select(c => new KeyValuePair<int, string>(c,
					 string.Format(RS.FfmConfigViewModel_FfmConfigViewModel_Channel, c))));
			// Range(0, 256) yields keys 0 through 255, each labelled as a group.
			EchoNamespaceList = new BindableCollection<KeyValuePair<int, string>>(Enumerable.Range(0, 256).Select(c => new KeyValuePair<int, string>(c,
					 string.Format(RS.FfmConfigViewModel_FfmConfigViewModel_Group, c))));
			// Builds one entry per DeviceRoleEnum member, in the order Enum.GetValues returns
			// them, each with the display name from FfmRev2Helper.
			ChannelModeList = new BindableCollection<KeyValuePair<DeviceRoleEnum, string>>(Enum.GetValues(typeof(DeviceRoleEnum)).Cast<DeviceRoleEnum>().Select(c =>
				new KeyValuePair<DeviceRoleEnum, string>(c, FfmRev2Helper.GetDisplayName(c))));
		}



		
		public void DisabeWidget()
		{
			IsVisible = false;
		}

		/// <summary>
		/// The editable settings below share one pattern: an equal value is ignored; otherwise the
		/// change is raised and, unless _internalChanges is set, the form is marked dirty.
		/// </summary>
		public bool IsUpsPresent
		{
			get { return _isUpsPresent; }
			set
			{
				if (value == _isUpsPresent) return;
				_isUpsPresent = value;
				NotifyOfPropertyChange(() => IsUpsPresent);
				if (!_internalChanges)
					HasChanges = true;
			}
		}

		public IObservableCollection<KeyValuePair<int, string>> EchoIdList { get; }

		public int EchoId
		{
			get { return _echoId; }
			set
			{
				if (value == _echoId) return;
				_echoId = value;
				NotifyOfPropertyChange(() => EchoId);
				if (!_internalChanges)
					HasChanges = true;
			}
		}

		public IObservableCollection<KeyValuePair<int, string>> EchoNamespaceList { get; }

		public int EchoNamespace
		{
			get { return _echoNamespace; }
			set
			{
				if (value == _echoNamespace) return;
				_echoNamespace = value;
				NotifyOfPropertyChange(() => EchoNamespace);
				if (!_internalChanges)
					HasChanges = true;
			}
		}

		public long Ch1Freq
		{
			get { return _ch1Freq; }
			set
			{
				if (value == _ch1Freq) return;
				_ch1Freq = value;
				NotifyOfPropertyChange(() => Ch1Freq);
				if (!_internalChanges)
					HasChanges = true;
			}
		}

		public long Ch2Freq
		{
			get { return _ch2Freq; }
			set
			{
				if (value == _ch2Freq) return;
				_ch2Freq = value;
				NotifyOfPropertyChange(() => Ch2Freq);
				if (!_internalChanges)
					HasChanges = true;
			}
		}

		public long Ch3Freq
		{
			get { return _ch3Freq; }
			set
			{
				if (value == _ch3Freq) return;
				_ch3Freq = value;
				NotifyOfPropertyChange(() => Ch3Freq);
				if (!_internalChanges)
					HasChanges = true;
			}
		}

		public IObservableCollection<KeyValuePair<DeviceRoleEnum, string>> ChannelModeList { get; }

		public DeviceRoleEnum Ch1Mode
		{
			get { return _ch1Mode; }
			set
			{
				if (value == _ch1Mode) return;
				_ch1Mode = value;
				NotifyOfPropertyChange(() => Ch1Mode);
				if (!_internalChanges)
					HasChanges = true;
			}
		}

		 
		public DeviceRoleEnum Ch2Mode
		{
			get { return _ch2Mode; }
			set
			{
				if (value == _ch2Mode) return;
				_ch2Mode = value;
				NotifyOfPropertyChange(() => Ch2Mode);
				if (!_internalChanges)
					HasChanges = true;
			}
		}

		 
		public DeviceRoleEnum Ch3Mode
		{
			get { return _ch3Mode; }
			set
			{
				if (value == _ch3Mode) return;
				_ch3Mode = value;
				NotifyOfPropertyChange(() => Ch3Mode);
				if (!_internalChanges)
					HasChanges = true;
			}
		}

		/// <summary>
		/// Restores only visibility and then starts a background reload from the device. If the
		/// profile has no FfmConfigViewModelProfile entry, it returns early and no reload happens.
		/// </summary>
		public void Load(IProfile profile)
		{
			var profileInfo = profile.Get<FfmConfigViewModelProfile>();
			if (profileInfo == null)
			{
				return;
			}
			IsVisible = profileInfo.IsVisible;
			UpdateConfig();
		}

		/// <summary>
		/// Stores a new profile entry holding only IsVisible; device settings are not kept in the
		/// profile.
		/// </summary>
		public void Save(IProfile profile)
		{
			var cs = new FfmConfigViewModelProfile { IsVisible = IsVisible };
			profile.Set(cs);
		}
		public bool IsVisible
		{
			get { return _isVisible; }
			set
			{
				if (value == _isVisible) return;
				_isVisible = value;
				NotifyOfPropertyChange(() => IsVisible);
			}
		}

		/// <summary>
		/// Awaits a full reload and records the outcome in IsInit. UpdateConfigAsync catches its
		/// own exceptions, so a failed device read is reported there and Init still returns true.
		/// </summary>
		public async Task<bool> Init(CancellationToken cancelToken)
		{
			try
			{
				await UpdateConfigAsync();
				return IsInit = true;
			}
			catch (Exception ex)
			{
				IoC.Get<IWindowManager>().ShowError(DisplayName, string.Format(RS.ExtendedGridViewModel_InitException, DisplayName), ex);
				return IsInit = false;
			}
		}

		public bool IsInit { get; private set; }

		public bool IsHighlighted
		{
			get { return _isHightLighted; }
			set
			{
				if (value == _isHightLighted) return;
				_isHightLighted = value;
				NotifyOfPropertyChange(() => IsHighlighted);
			}
		}

		public void GetHighlight()
		{
			IsHighlighted = true;
		}

		public void LostHighlight()
		{
			IsHighlighted = false;
		}

		/// <summary>
		/// Returns at once. StartCommissioningAsync is async void, so the started task completes at
		/// its first await, and its errors are handled inside it.
		/// </summary>
		public void StartCommissioningCh1()
		{
			Task.Factory.StartNew(() => StartCommissioningAsync(EChannelEnum.CHANNEL1), TaskCreationOptions.LongRunning);
		}

		public void StartCommissioningCh2()
		{
			Task.Factory.StartNew(() => StartCommissioningAsync(EChannelEnum.CHANNEL2), TaskCreationOptions.LongRunning);
		}

		public void StartCommissioningCh3()
		{
			Task.Factory.StartNew(() => StartCommissioningAsync(EChannelEnum.CHANNEL3), TaskCreationOptions.LongRunning);
		}

		/// <summary>
		/// Asks the device to start commissioning the channel, then polls the commissioning state
		/// until the device stops reporting BUSY_COMMISSIONING. Failures are only logged, with no
		/// dialog, and the finally block clears IsBusy on both success and failure.
		/// </summary>
		private async void StartCommissioningAsync(EChannelEnum channel)
		{
			
			try
			{
				IsBusy = true;
				var devId = _map.GetDeviceId(_ffm.VirtualPath);
				var user = AuthServiceHelper.GetUserName(_authService);
				_logger.Debug($"{devId}: User '{user}' start autocommissioning for {channel}");
				await _ffm.StartCommissioning(channel);
				EStateCommissioningEnum state;
				// Each pass awaits one state query; the loop ends on the first state other than
				// BUSY_COMMISSIONING.
				while ((state = await _ffm.GetCommissioningState()) == EStateCommissioningEnum.BUSY_COMMISSIONING)
				{
				}
				_logger.Debug($"{devId}: Autocommissioning for {channel} complete");
			}
			catch (Exception ex)
			{
				_logger.Error(ex, "Error to start autocommissioning for channel");
			}
			finally
			{
				IsBusy = false;
			}
		}

		public bool IsBusy
		{
			get { return _isBusy; }
			set
			{
				if (value == _isBusy) return;
				_isBusy = value;
				NotifyOfPropertyChange(() => IsBusy);
			}
		}

		/// <summary>
		/// Setting this also sets CanSaveConfig to the same value, so saving is enabled exactly
		/// while the form is dirty. Within this class it is set only to true, from the property
		/// setters.
		/// </summary>
		public bool HasChanges
		{
			get { return _hasChanges; }
			set
			{
				if (value == _hasChanges) return;
				_hasChanges = value;
				NotifyOfPropertyChange(() => HasChanges);
				CanSaveConfig = value;
			}
		}

		/// <summary>
		/// By Caliburn.Micro convention, this Can-prefixed property guards the SaveConfig action.
		/// </summary>
		public bool CanSaveConfig
		{
			get { return _canSaveConfig; }
			set
			{
				if (value == _canSaveConfig) return;
				_canSaveConfig = value;
				NotifyOfPropertyChange(() => CanSaveConfig);
			}
		}

		public void SaveConfig()
		{
			Task.Factory.StartNew(SaveConfigAsync, TaskCreationOptions.LongRunning);
		}

		/// <summary>
		/// Writes settings in a fixed order: echo id, echo namespace, channel configuration, then
		/// UPS flag. After each write it logs the device's value against the form's value, and at
		/// the end it reloads the form. An exception stops at that step, leaving earlier writes in
		/// place, and shows an error dialog.
		/// </summary>
		private async void SaveConfigAsync()
		{
			
			
			try
			{
				var devId = _map.GetDeviceId(_ffm.VirtualPath);
				var user = AuthServiceHelper.GetUserName(_authService);
				IsBusy = true;
				// Raised before the first await so that the reload at the end does not mark the
				// form dirty.
				_internalChanges = true;
				await _ffm.SetEchoId(EchoId).ConfigureAwait(false);
				// The device value is re-read after the write and passed to LogChangesInfo
				// together with the form's value.
				_logger.LogChangesInfo(c => $"{devId}: User {user} changed {nameof(EchoId)}{c}", await _ffm.GetEchoId().ConfigureAwait(false), EchoId);

				await _ffm.SetEchoNamesapce(EchoNamespace).ConfigureAwait(false);
				_logger.LogChangesInfo(c => $"{devId}: User {user} changed {nameof(EchoNamespace)}{c}", await _ffm.GetEchoNamesapce().ConfigureAwait(false), EchoNamespace);

				// Edits a clone of the device's current configuration. Fields the form doesn't
				// expose keep their device values, and oldConfig stays intact for the change log.
				var oldConfig = await _ffm.GetChannelConfig().ConfigureAwait(false);
				var newConfig = oldConfig.Clone();
				newConfig.Channel1.Carr_freq = Ch1Freq;
				newConfig.Channel1.Dev_role = Ch1Mode;

				newConfig.Channel2.Carr_freq = Ch2Freq;
				newConfig.Channel2.Dev_role = Ch2Mode;

				newConfig.Channel3.Carr_freq = Ch3Freq;
				newConfig.Channel3.Dev_role = Ch3Mode;
				_logger.LogChangesInfo(c => $"{devId}: User {user} changed ChannelConfig{c}", oldConfig, newConfig);
				await _ffm.SetChannelConfig(newConfig).ConfigureAwait(false);

				await _ffm.SetUpsPresent(IsUpsPresent).ConfigureAwait(false);
				_logger.LogChangesInfo(c => $"{devId}: User {user} changed {nameof(IsUpsPresent)}{c}", await _ffm.GetUpsPresent(), IsUpsPresent);
				// The reload picks up what the device now reports. Its own finally clears IsBusy
				// and _internalChanges, and this method's finally then clears them again.
				await UpdateConfigAsync().ConfigureAwait(false);

			}
			catch (Exception ex)
			{
				_logger.Error(ex, $"{_map.GetDeviceId(_ffm.VirtualPath)}: Exception occure when update config:{ex.Message}");
				IoC.Get<IWindowManager>().ShowError(RS.FfmConfigViewModel_UpdateConfigAsync_ErrorCap, string.Format(RS.FfmConfigViewModel_UpdateConfigAsync_ErrorMsg, ex.Message), ex);
			}
			finally
			{
				IsBusy = false;
				_internalChanges = false;
			}
		}

		/// <summary>
		/// Starts a background reload; the returned task is not awaited, and UpdateConfigAsync
		/// reports its own errors.
		/// </summary>
		public void UpdateConfig()
		{
			Task.Factory.StartNew(UpdateConfigAsync, TaskCreationOptions.LongRunning);
		}

		/// <summary>
		/// Reads every setting from the device into the properties while _internalChanges is
		/// raised, so these assignments don't set HasChanges. On failure it logs the error, shows a
		/// dialog and skips the event; properties assigned before the failure keep their new
		/// values.
		/// </summary>
		private async Task UpdateConfigAsync()
		{
			try
			{
				var devId = _map.GetDeviceId(_ffm.VirtualPath);
				IsBusy = true;
				_internalChanges = true;

				_logger.Trace($"{devId}: Begin update config");
				EchoId = await _ffm.GetEchoId().ConfigureAwait(false);
				EchoNamespace = await _ffm.GetEchoNamesapce().ConfigureAwait(false);
				var config = await _ffm.GetChannelConfig().ConfigureAwait(false);

				Ch1Freq = config.Channel1.Carr_freq;
				Ch1Mode = config.Channel1.Dev_role;
				Ch2Freq = config.Channel2.Carr_freq;
				Ch2Mode = config.Channel2.Dev_role;
				Ch3Freq = config.Channel3.Carr_freq;
				Ch3Mode = config.Channel3.Dev_role;
				IsUpsPresent = await _ffm.GetUpsPresent();
				// Reached only after every read succeeded, and tells subscribers which device path
				// was refreshed.
				IoC.Get<IEventAggregator>().PublishOnCurrentThread(new FfmConfigChangedEvent { DevicePath = _ffm.VirtualPath });
			}
			catch (Exception ex)
			{
				_logger.Error(ex, $"{_map.GetDeviceId(_ffm.VirtualPath)}: Exception occure when update config:{ex.Message}");
				IoC.Get<IWindowManager>().ShowError(RS.FfmConfigViewModel_UpdateConfigAsync_ErrorCap, string.Format(RS.FfmConfigViewModel_UpdateConfigAsync_ErrorMsg, ex.Message), ex);
			}
			finally
			{
				IsBusy = false;
				_internalChanges = false;
			}
		}

		public void Dispose()
		{

		}
	}
}
