/*
 * Shows and edits the settings of an FFM device through IFFM2Driver: working channel, alarm-check
 * time, calibration period and current frequency, plus a polled commissioning state. UpdateConfig
 * reads the settings into the bound properties while _internalUpdateFlag is raised, so the setters
 * do not send those values back to the device. When the user changes a value, its setter sends it
 * to the device and then rereads the whole configuration. A timer polls the commissioning state to
 * refresh TextState and CanStartCalibration, and Dispose stops that timer.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using NLog;
using ElbeBex.UrbNet;
using ElbeBex.View;

namespace ElbeBex.Rcu
{
	public class FfmConfigViewModel : Screen, IDisposable
	{
		private readonly Logger _logger = LogManager.GetCurrentClassLogger();
		private readonly IFFM2Driver _ffm;
		private string _selectedChannel;
		private string _selectedChannelText;
		private int _timeCheckAlarm;
		/// <summary>
		/// Raised while UpdateConfig copies device values into properties. Setters and Write
		/// methods check it so that values just read are not written back.
		/// </summary>
		private bool _internalUpdateFlag;
		private int _calibPeriod;
		private readonly IDisposable _timer;
		/// <summary>
		/// True while a state poll is awaiting the device. The timer's Where filter drops ticks
		/// during that time, so polls never overlap.
		/// </summary>
		private bool _stateUpdating;
		private string _textState;
		private bool _canStartCalibration;
		private int _freq;
		/// <summary>
		/// Keeps a second UpdateConfig from running while one is still awaiting device reads. A
		/// later call returns at once.
		/// </summary>
		private bool _alreadyUpdating;

		public FfmConfigViewModel(IFFM2Driver ffm)
		{
			_ffm = ffm;
			// Holds the same two display strings that UpdateConfig and WriteChannel map to and
			// from FFMChannelNumberEnum.
			ChannelItems = new BindableCollection<string> {Channel1, Channel2};

			SetChannelToUnknown();

			// The first read is started without waiting for it, so the constructor returns before
			// the device answers.
			Task.Factory.StartNew(UpdateConfig);
			// The first tick comes after 1 ms, then one every 2 s. If a poll takes 3 s, the tick
			// at 2 s is dropped and the next poll runs at 4 s.
			_timer = Observable.Timer(TimeSpan.FromMilliseconds(1), TimeSpan.FromSeconds(2))
							   .Where(_ => !_stateUpdating)
							   .Subscribe(_ =>
							   {
								   UpdateCalibrationState();
							   });
		}

		

		private async void UpdateCalibrationState()
		{
			// Set before the first await, so the flag is already true when the subscription
			// callback returns.
			_stateUpdating = true;
			try
			{
				var state = await _ffm.GetCommissioningState();
				// Calibration can be started only in Absence, LowSignal, CalibrFail and Unknown.
				// Search, Capture, Calibr and Finish disable it.
				switch (state)
				{
					case FFMCommissioningStateEnum.Search:
						TextState = RS.FfmConfigViewModel_UpdateCalibrationState_Search;
						CanStartCalibration = false;
						break;
					case FFMCommissioningStateEnum.Capture:
						TextState = RS.FfmConfigViewModel_UpdateCalibrationState_Capture;
						CanStartCalibration = false;
						break;
					case FFMCommissioningStateEnum.Absence:
						TextState = RS.FfmConfigViewModel_UpdateCalibrationState_Absence;
						CanStartCalibration = true;
						break;
					case FFMCommissioningStateEnum.LowSignal:
						TextState = RS.FfmConfigViewModel_UpdateCalibrationState_LowSignal;
						CanStartCalibration = true;
						break;
					case FFMCommissioningStateEnum.Calibr:
						TextState = RS.FfmConfigViewModel_UpdateCalibrationState_Calibr;
						CanStartCalibration = false;
						break;
					case FFMCommissioningStateEnum.CalibrFail:
						TextState = RS.FfmConfigViewModel_UpdateCalibrationState_CalibrFail;
						CanStartCalibration = true;
						break;
					case FFMCommissioningStateEnum.Unknown:
						TextState = RS.FfmConfigViewModel_UpdateCalibrationState_Unknown;
						CanStartCalibration = true;
						break;
					case FFMCommissioningStateEnum.Finish:
						TextState = RS.FfmConfigViewModel_UpdateCalibrationState_Finish;
						CanStartCalibration = false;
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
			catch (Exception e)
			{
				// Errors, including an unlisted enum value, are only logged. TextState and
				// CanStartCalibration keep their previous values.
				_logger.Warn(e, "Ошибка обновления состояния калибровки FFM");
			}
			finally
			{
				_stateUpdating = false;
			}
		}

		protected override async void OnActivate()
		{
			// Rereads the device on every activation, before base activation runs.
			await UpdateConfig();
			base.OnActivate();
		}

		private async Task UpdateConfig()
		{
			_internalUpdateFlag = true;
			if (_alreadyUpdating) return;
			_alreadyUpdating = true;
			try
			{
				// Reads run in a fixed order: channel, alarm time, calibration period, frequency.
				// If one throws, the later ones are not read.
				var channel = await _ffm.GetWorkChannel();
				switch (channel)
				{
					case FFMChannelNumberEnum.Channel1:
						SelectedChannel = Channel1;
						break;
					case FFMChannelNumberEnum.Channel2:
						SelectedChannel = Channel2;
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
				var timeCheckAlarm = await _ffm.GetTimeToCheckAlarm();
				TimeCheckAlarm = timeCheckAlarm;
				var calibrPeriod = await _ffm.GetCalibrPeriod();
				CalibPeriod = calibrPeriod;

				var ffmCfg = await _ffm.ReadFerqConfig();
				Freq = ffmCfg.CurrFreq.Freq;
			}
			catch (Exception e)
			{
				// TimeCheckAlarm = 0 goes through its setter while the flag is still raised, so
				// the 0 is only shown and never written to the device.
				SetChannelToUnknown();
				SetTimeCheckAlarmUnknown();
				IoC.Get<IWindowManager>()
				   .ShowError(RS.FfmConfigViewModel_UpdateConfig_ErrorCaption, RS.FfmConfigViewModel_UpdateConfig_ErrorMessage, e);
			}
			finally
			{
				// Cleared in finally, so a failed read cannot leave writes suppressed.
				_internalUpdateFlag = false;
				_alreadyUpdating = false;
			}
		}

		public int CalibPeriod
		{
			get
			{
				return _calibPeriod;
			}
			set
			{
				// Returning on an equal value means rereading an unchanged setting neither
				// notifies the view nor writes to the device.
				if (value == _calibPeriod)
					return;
				_calibPeriod = value;
				NotifyOfPropertyChange(() => CalibPeriod);
				if (_internalUpdateFlag == false)
				{
					WriteCalibPeriod(_calibPeriod);
				}
			}
		}

		private async void WriteCalibPeriod(int calibPeriod)
		{
			try
			{
				await _ffm.SetCalibrPeriod(calibPeriod);
			}
			catch (Exception e)
			{
				IoC.Get<IWindowManager>()
				   .ShowError(RS.FfmConfigViewModel_UpdateConfig_ErrorCaption, RS.FfmConfigViewModel_WriteCalibPeriod_Message, e);
			}
			// Rereads after both success and failure, so the view ends up showing the value the
			// device actually holds.
			await UpdateConfig();
		}

		public int TimeCheckAlarm
		{
			get
			{
				return _timeCheckAlarm;
			}
			set
			{
				if (value == _timeCheckAlarm)
					return;
				_timeCheckAlarm = value;
				NotifyOfPropertyChange(() => TimeCheckAlarm);
				if (_internalUpdateFlag == false)
				{
					WriteTimeCheckAlarm(_timeCheckAlarm);
				}
			}
		}

		private async void WriteTimeCheckAlarm(int timeCheckAlarm)
		{
			try
			{
				await _ffm.SetTimeToCheckAlarm(timeCheckAlarm);
			}
			catch (Exception e)
			{
				IoC.Get<IWindowManager>()
				   .ShowError(RS.FfmConfigViewModel_UpdateConfig_ErrorCaption, RS.FfmConfigViewModel_WriteCalibPeriod_Message, e);
			}
			await UpdateConfig();
		}

		private void SetTimeCheckAlarmUnknown()
		{
			TimeCheckAlarm = 0;
		}

		private async void WriteChannel(string channelName)
		{
			// Skips the write when the channel was set by UpdateConfig.
			if (_internalUpdateFlag)
				return;
			try
			{
				FFMChannelNumberEnum ch;
				switch (channelName)
				{
					case Channel1:
						ch = FFMChannelNumberEnum.Channel1;
						break;
					case Channel2:
						ch = FFMChannelNumberEnum.Channel2;
						break;
					default:
						// Any string other than the two channel names throws inside the try and
						// ends up in the error dialog.
						throw new ArgumentOutOfRangeException();
				}

				await _ffm.SetWorkChannel(ch);
			}
			catch (Exception e)
			{
				IoC.Get<IWindowManager>()
				   .ShowError(RS.FfmConfigViewModel_UpdateConfig_ErrorCaption, RS.FfmConfigViewModel_WriteCalibPeriod_Message, e);
			}
			await UpdateConfig();
		}

		private void SetChannelToUnknown()
		{
			// Changes only the text. SelectedChannel keeps its last value.
			SelectedChannelText = RS.FfmConfigViewModel_UpdateCalibrationState_Unknown;
		}

		public BindableCollection<string> ChannelItems { get; set; }

		private const string Channel1 = "Канал 1";
		private const string Channel2 = "Канал 2";


		public string SelectedChannelText
		{
			get
			{
				return _selectedChannelText;
			}
			set
			{
				if (value == _selectedChannelText)
					return;
				_selectedChannelText = value;
				NotifyOfPropertyChange(() => SelectedChannelText);
			}
		}

		public string SelectedChannel
		{
			get
			{
				return _selectedChannel;
			}
			set
			{
				if (value == _selectedChannel)
					return;
				_selectedChannel = value;
				NotifyOfPropertyChange(() => SelectedChannel);
				// Unlike CalibPeriod, this setter always calls its writer. The flag check happens
				// inside WriteChannel.
				WriteChannel(_selectedChannel);
			}
		}


		public int Freq
		{
			get
			{
				return _freq;
			}
			set
			{
				if (value == _freq)
					return;
				_freq = value;
				NotifyOfPropertyChange(() => Freq);
				WriteFreq(_freq);
			}
		}

		private async void WriteFreq(int freq)
		{
			if (_internalUpdateFlag)
				return;
			try
			{
				// Read-modify-write: only CurrFreq.Freq is replaced, so the other frequency
				// settings keep the values the device reported.
				var ferqConfig = await _ffm.ReadFerqConfig();
				ferqConfig.CurrFreq.Freq = freq;
				await _ffm.WriteFreqConfig(ferqConfig);
			}
			catch (Exception e)
			{
				IoC.Get<IWindowManager>()
				   .ShowError(RS.FfmConfigViewModel_UpdateConfig_ErrorCaption, RS.FfmConfigViewModel_WriteCalibPeriod_Message, e);
			}
			finally
			{
				_internalUpdateFlag = false;
			}
			await UpdateConfig();
		}
		
		public string TextState
		{
			get
			{
				return _textState;
			}
			set
			{
				if (value == _textState)
					return;
				_textState = value;
				NotifyOfPropertyChange(() => TextState);
			}
		}

		/// <summary>
		/// By the Caliburn.Micro naming convention, this property enables or disables the
		/// StartCalibration action.
		/// </summary>
		public bool CanStartCalibration
		{
			get
			{
				return _canStartCalibration;
			}
			set
			{
				if (value.Equals(_canStartCalibration))
				{
					return;
				}
				_canStartCalibration = value;
				NotifyOfPropertyChange(() => CanStartCalibration);
			}
		}

		public async void StartCalibration()
		{
			// Disabled at once so repeated clicks cannot start commissioning twice. It is
			// re-enabled only on failure. After success, the next state poll decides.
			CanStartCalibration = false;
			try
			{
				await _ffm.StartCommissioning();
			}
			catch (Exception e)
			{
				CanStartCalibration = true;
				IoC.Get<IWindowManager>()
				   .ShowError(RS.FfmConfigViewModel_UpdateConfig_ErrorCaption, RS.FfmConfigViewModel_StartCalibration_Message, e);
			}
		}

		public void Dispose()
		{
			// Stops the polling. No further state requests are sent.
			_timer.Dispose();
		}
	}
}
