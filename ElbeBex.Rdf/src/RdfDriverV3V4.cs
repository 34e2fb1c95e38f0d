/*
 * Drives an RDF device through an Urb driver. Connect reads the channel config, polls once, then
 * polls the peleng method every 30 ms. Each successful poll updates the target model and publishes
 * a state. A failed poll downgrades the connection, disables the current pelengator's targets and
 * feeds a 3-second error sampler that logs. Other members map straight to Urb calls, choosing V3
 * or V4 calls by interface major version. Owned disposables are stacked and released in
 * DisposeAsync before the Urb driver.
 */
using System;
using Semver;
using System.Collections.Concurrent;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Tormeno.Net.Desc;
using NLog;
using ElbeBex.Core;
using ElbeBex.Core.Common;
using ElbeBex.UrbNet;

namespace ElbeBex.Rdf
{
	public class RdfDriverV3V4 : IRdfDriver
	{
		protected readonly IUrbDriver _urb;
		private readonly SemVersion _interfaceVersion;

		private readonly TimeSpan _requestDirectionInterval = TimeSpan.FromMilliseconds(30);
		private readonly TimeSpan _requestErrorPublishInterval = TimeSpan.FromMilliseconds(1000);

		/// <summary>
		/// ConcurrentStack enumerates last-pushed first, so DisposeAsync releases the newest items
		/// first.
		/// </summary>
		private readonly ConcurrentStack<IDisposable> _handlers = new ConcurrentStack<IDisposable>();
		private readonly TargetModel _model = new TargetModel(100, 16);

		private readonly object _sync = new object();
		protected readonly Subject<RdfState> StateSubject = new Subject<RdfState>();
		private readonly Subject<int> _pelengatorNumberChangedSubject = new Subject<int>();
		/// <summary>
		/// Static callback, so failures are logged at most once per three seconds with their count.
		/// </summary>
		protected readonly ErrorSampleStream RequestError = new ErrorSampleStream(TimeSpan.FromSeconds(3), OnRequestError);

		/// <summary>
		/// 1 while a peleng request is in flight, 0 otherwise; set and cleared with Interlocked.
		/// </summary>
		private int _pelengRequestNotComplete;

		private IRdfFileUpload _fileUploadIfc;

		private RdfConnectionState _cuurConn;
		/// <summary>
		/// Consecutive failed polls since the last success; DowngradeConnection derives _cuurConn
		/// from it.
		/// </summary>
		private int _connErrors;

		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
		private const string PelengMethodName = "mPollPelengListV3";

		public RdfDriverV3V4(IUrbDriver urb, SemVersion interfaceVersion)
		{
			_urb = urb;
			this._interfaceVersion = interfaceVersion;
			ToDisposeStack(_model);
			ToDisposeStack(StateSubject);
			ToDisposeStack(_pelengatorNumberChangedSubject);
			ToDisposeStack(RequestError);
		}

		public async Task Connect(string devicePath)
		{
			try
			{
				// Config is read first so PelengatorNumber is set before the first poll tags
				// targets with it; a failure is logged and rethrown and no polling starts.
				await ReadConfig();
				await UpdateDirectionTick();
			}
			catch (Exception ex)
			{
				Logger.Error(ex, $"Error to init Rdf urb driver");
				throw;
			}
			// Polling starts only after the first poll succeeded; tick tasks are not awaited, and
			// overlapping ticks return early through the in-flight flag.
			ToDisposeStack(Observable.Interval(_requestDirectionInterval).Subscribe(_ => UpdateDirectionTick()));
		}

		private static void OnRequestError(int count, Exception ex)
		{
			Logger.Error(ex, $"'{count}' error to request peleng. Last error: {ex.Message}");
		}

		public RdfState CurrentState { get; protected set; }

		public IObservable<RdfState> OnStateChanged => StateSubject;

		public virtual RdfTarget[] CurrentTargets => _model.GetTargets();

		public virtual IObservable<RdfTargetAction> OnTargetAction => _model;

		protected virtual async Task UpdateDirectionTick()
		{
			if (IsDisposed)
			{
				return;
			}

			
			//Single concurrent request only
			if (Interlocked.CompareExchange(ref _pelengRequestNotComplete, value: 1, comparand: 0) != 0)
			{
				// Another request is still waiting on the device, so this tick is skipped, not
				// queued.
				return;
			}

			try
			{
				var ins = await _urb.Method(PelengMethodName).Call();
				var result = new SPelengAdvV3(ins);
				_model.Update(result.Peleng, PelengatorNumber);
				UpdateState(result);
				// Any successful poll clears the error count and marks the connection Connected.
				UpgradeConnection();
			}
			catch (Exception ex)
			{
				// The connection is downgraded first because UpdateUnknwonState reads _cuurConn.
				DowngradeConnection();
				UpdateUnknwonState();
				_model.SetAllDisable(PelengatorNumber);
				RequestError.OnError(ex);
			}
			finally
			{
				Interlocked.Exchange(ref _pelengRequestNotComplete, 0);
			}
		}

		protected void DowngradeConnection()
		{
			// After 1 or 2 consecutive failures the state is Downgrade; from the third on the last
			// check wins and it is Disconnected.
			_connErrors++;
			if (_connErrors > 0 && _connErrors < 1)
				_cuurConn = RdfConnectionState.Connected;
			if (_connErrors >= 1 && _connErrors <= 3)
				_cuurConn = RdfConnectionState.Downgrade;
			if (_connErrors >= 3)
				_cuurConn = RdfConnectionState.Disconnected;
		}

		protected void UpgradeConnection()
		{
			_connErrors = 0;
			_cuurConn = RdfConnectionState.Connected;
		}

		private void UpdateState(SPelengAdvV3 result)
		{
			if (IsDisposed)
			{
				return;
			}
			RdfStateEnum s = RdfStateEnum.Unknown;

			switch (result.IntegralEvaluation)
			{
				case EAlarmStateEnum.EasNorm:
					s = RdfStateEnum.Normal;
					break;
				case EAlarmStateEnum.EasWarning:
					s = RdfStateEnum.Warning;
					break;
				case EAlarmStateEnum.EasAlarm:
					s = RdfStateEnum.Error;
					break;
				default:
					// This throw happens inside UpdateDirectionTick's try, so an unexpected alarm
					// value counts as a failed poll.
					throw new ArgumentOutOfRangeException();
			}

			// MuDu of zero maps to Active work mode, any other value to Passive.
			CurrentState = new RdfState
			(
				RdfConnectionState.Connected,
				s,
				result.SwitchState == ESwitchStateEnum.EssOn ? RdfSwitchState.PassiveEnabled : RdfSwitchState.PassiveDisabled,
				result.MuDu == 0 ? RdfWorkModeEnum.Active : RdfWorkModeEnum.Passive,
				result.SelfControlState == SelfControlStateEnum.Running ? RdfSelfControlState.Running : RdfSelfControlState.NotRunning
			);
			
			StateSubject.OnNext(CurrentState);
		}

		protected void UpdateUnknwonState()
		{
			if (IsDisposed)
			{
				return;
			}

			//handle continues disconnect
			if (_cuurConn == RdfConnectionState.Downgrade && CurrentState != null)
			{
				// While only downgraded, the last known device readings are kept and only the
				// connection field changes; when disconnected, or before any state exists, every
				// field becomes Unknown.
				CurrentState = new RdfState(
					_cuurConn,
					CurrentState.State,
					CurrentState.SwitchState,
					CurrentState.WorkMode,
					CurrentState.SelfControlState);
			}
			else
			{
				CurrentState = new RdfState(
					_cuurConn,
					RdfStateEnum.Unknown,
					RdfSwitchState.Unknown,
					RdfWorkModeEnum.Unknown,
					RdfSelfControlState.Unknown);
			}
			StateSubject.OnNext(CurrentState);
		}

		public virtual RdfTargetFrame[] GetFrames()
		{
			return _model.GetFrames();
		}

		public virtual IObservable<RdfTargetFrame> OnFrameAdd => _model;

		public Task<RdfTelemetry> ReadTelemetry()
		{
			return _urb.Method("mTelemetria").CallWithResult<RdfTelemetry>();
		}

		public int PelengatorNumber
		{
			get
			{
				lock (_sync)
				{
					return _pelengatorNumber;
				}
			}
			private set
			{
				lock (_sync)
				{
					_pelengatorNumber = value;
				}

				// Raised outside the lock on every set, even when the value is unchanged.
				_pelengatorNumberChangedSubject.OnNext(_pelengatorNumber);
			}
		}

		public IObservable<int> PelengatorNumberChanged => _pelengatorNumberChangedSubject;

		public async Task<RdfConfig> ReadConfig()
		{
			var result = await _urb.Property("pChannelConfigs").Read<RdfConfig>();
			// PelengatorNumber is set, raising PelengatorNumberChanged, before brush keys are
			// looked up under it.
			PelengatorNumber = result.PelengatorNumber;
			foreach (var d in result.Channels)
			{
				// Brush keys come from local settings in RdfAppConfig, not from the device.
				d.ChannelBrushKey = RdfAppConfig.GetBrushKey(d.ChannelNumber, PelengatorNumber);
			}
			return result;
		}

		public Task WriteConfig(RdfConfig value)
		{
			foreach (var d in value.Channels)
			{
				// Brush keys are stored locally under the current PelengatorNumber before the
				// config goes to the device; they reach user settings only when
				// RdfAppConfig.SaveSettings runs.
				RdfAppConfig.SetBrushKey(d.ChannelNumber, PelengatorNumber, d.ChannelBrushKey);
			}
			return _urb.Property("pChannelConfigs").Write(value);
		}

		public async Task<AntennTypeEnum> GetAntennType()
		{
			return CountAntHelper.DeserializeFrom((EnumInstance) await _urb.Method("mGetCountAnt").Call());
		}

		public async Task<IRdfSelfControlData> GetSelfControlState()
		{
			// Major below 4 uses the V3 method; 4 and above use the V4 method and data type.
			if (_interfaceVersion.Major < 4)
			{
				var p = await _urb.Method("mStateChanAndAnt").CallWithResult<RdfSelfControlData>();
				return p;
			}
			else if (_interfaceVersion.Major >= 4)
			{
				var p = await _urb.Method("mStateChanAndAntV4").CallWithResult<RdfSelfControlDataV4>();
				return p;
			}
			throw new NotImplementedException("Version of RDF not implemented");
		}

		public Task RunSelfControl()
		{
			return _urb.Method("mRunSelfControl").Call();
		}

		public Task<IRdfFileUpload> GetFileUploadIfc()
		{
			// Created once under _sync and added to the dispose stack; for major version 1 or
			// lower null is returned on every call and nothing is cached.
			if (_fileUploadIfc == null)
			{
				lock (_sync)
				{
					if(_fileUploadIfc == null)
					{
						//l4 does not support loader
						if (_interfaceVersion.Major <= 1)
						{
							return Task.FromResult<IRdfFileUpload>(null);
						}
						_fileUploadIfc = new RdfFileUpload(_urb);
						ToDisposeStack(_fileUploadIfc);
					}
				}
			}
			return Task.Factory.StartNew<IRdfFileUpload>(() =>
			{
				return _fileUploadIfc;
			});
		}

		private void ToDisposeStack(IDisposable itemToDispos)
		{
			_handlers.Push(itemToDispos);
		}

		/// <summary>
		/// Set by DisposeAsync; the poll and state updates check it and stop publishing.
		/// </summary>
		public bool IsDisposed => Thread.VolatileRead(ref _disposeFlag) > 0;

		public async Task DisposeAsync()
		{
			Thread.VolatileWrite(ref _disposeFlag, (byte)1);
			// A failing handler is logged and does not stop the rest; the Urb driver is disposed
			// last and its failure is rethrown.
			foreach (var d in _handlers)
			{
				try
				{
					d.Dispose();
				}
				catch (Exception ex)
				{
					Logger.Error(ex, $"Error to dispose {d}");
				}
			}

			try
			{
				await _urb.DisposeAsync();
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Exception occure to dispose RDF driver");
				throw;
			}

			GC.SuppressFinalize(this);
		}

		private byte _disposeFlag;
		private int _pelengatorNumber;
	}
}
