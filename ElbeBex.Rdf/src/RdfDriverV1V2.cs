/*
 * Drives an Rdf device over the UrbNet link. It connects to the device, reads its channel
 * configuration and then polls for new frames every 300 ms. Each poll feeds the frames to a target
 * list model, republishes the raw array, and recomputes the connection and device state, which
 * OnStateChanged emits. Connect must run before any other device call, because it creates the
 * underlying driver. The subjects, the target model, the poll subscription and any file-upload
 * interface all go onto one stack, which DisposeAsync empties in reverse order before it disposes
 * the driver.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Tormeno.Net;
using Tormeno.Net.Desc;
using NLog;
using ElbeBex.UrbNet;

namespace ElbeBex.Rdf
{
    public class RdfDriverV1V2 : IRdfDriver
    {
        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Disposables owned by the driver. Later pushes, such as the poll subscription, are
        /// disposed first.
        /// </summary>
        private readonly Stack<IDisposable> _handlers = new Stack<IDisposable>();
        private readonly ITargetListModel _targets = new TargetListModel(100, TimeSpan.FromMilliseconds(400));
        private readonly TimeSpan _requestDirectionTimeSpan = TimeSpan.FromMilliseconds(300);
        private readonly Subject<RdfState> _stateSubject = new Subject<RdfState>();
        private readonly Subject<Int32> _pelegatorNumberSubject = new Subject<int>();
        private Subject<RdfPelengArrayV2> _publisher = new Subject<RdfPelengArrayV2>();

        private IUrbDriver _rdf;
        /// <summary>
        /// 0 when no poll is in flight and 1 while one is; it is changed only through Interlocked.
        /// </summary>
        private Int32 _pelengRequestNotComplete;
        /// <summary>
        /// Pid of the latest frame received, sent as the argument of each poll request.
        /// </summary>
        private Int32 _lastFramePid = 0;
        /// <summary>
        /// Count of consecutive failed polls; any successful poll resets it to 0.
        /// </summary>
        private Int32 _connErrors;
        private RdfConnectionState _cuurConn;
        private Int32 _pelengatorNumber = 0;

        private IRdfFileUpload _fileUploadIfc;

        public RdfDriverV1V2()
        {
            CurrentState =
                new RdfState(
                    RdfConnectionState.Disconnected,
                    RdfStateEnum.Unknown,
                    RdfSwitchState.Unknown,
                    RdfWorkModeEnum.Unknown,
                    RdfSelfControlState.Unknown);
            _handlers.Push(_targets);
            _handlers.Push(_stateSubject);
            _handlers.Push(_publisher);
            _handlers.Push(_pelegatorNumberSubject);
        }

        ~RdfDriverV1V2()
        {
        }

        public bool IsDisposed { get; private set; }

        public async Task DisposeAsync()
        {
            // Setting IsDisposed first also makes later poll ticks return early.
            if (IsDisposed) return;

            IsDisposed = true;
            while (_handlers.Count != 0) _handlers.Pop().Dispose();
            if (_rdf != null) await _rdf.DisposeAsync();
            _rdf = null;
        }

        private const String UrbInterfaceNamev3 = "RDF734v3";
        private const String UrbInterfaceNamev4 = "RDF734v4";

        public async Task Connect(string devicePath)
        {
            _rdf = UrbNetHelper.GetUrb(UrbNetService.Instance);

            var device = await UrbNetHelper.GetMap(UrbNetService.Instance).GetDevice(devicePath);
            // Uses the v3 interface when the device lists it, and falls back to v4 otherwise.
            var urbIfcName = device.ImplementIfc.Contains(UrbInterfaceNamev3) ? UrbInterfaceNamev3 : UrbInterfaceNamev4;
            _logger.Trace("{0}:Begin connect to device...", this);
            try
            {
                await _rdf.Init(devicePath, urbIfcName);
                // ReadConfig sets PelengatorNumber, which the poll needs to pick channel brushes,
                // so it runs before polling starts.
                await ReadConfig();
            }
            catch (Exception e)
            {
                _logger.Error(e, "Error to init Rdf urb driver");
                // The failure is logged and rethrown, and polling is not started.
                throw;
            }

            _logger.Trace("Run peleng reqest timer {0}", _requestDirectionTimeSpan);
            // The subscription is pushed so that DisposeAsync stops the polling.
            _handlers.Push(Observable.Interval(_requestDirectionTimeSpan).Subscribe(_ => UpdateDirectionTick()));
        }

        private const String GetPelengMethodName = "mPollPelengList";

        private async void UpdateDirectionTick()
        {
            if (IsDisposed) return;

            // Skips this tick if the previous request has not finished, so at most one poll is in
            // flight. For example, a poll that takes 700 ms lets the ticks at 300 and 600 ms pass.
            if (Interlocked.CompareExchange(ref _pelengRequestNotComplete, 1, 0) != 0)
            {
                return;
            }

            try
            {
                // Passes the last received Pid. Each returned frame is coloured by its channel and
                // the pelengator number, and its Pid becomes the next request's argument, so the
                // last frame in the list sets it.
                var result = await _rdf.Method(GetPelengMethodName).CallWithArgs<RdfCommonState>(_lastFramePid);
                foreach (var rdfPelengV2 in result.Pelengs)
                {
                    _targets.OnNext(new RdfTargetFrame(rdfPelengV2, RdfAppConfig.GetBrush(rdfPelengV2.ChannelNumber, PelengatorNumber)));
                    _lastFramePid = rdfPelengV2.Pid;
                }

                _publisher.OnNext(result.Pelengs);
                // The upgrade runs before UpdateState, so the published state carries Connected.
                UpgradeConnection();
                UpdateState(result);
            }
            catch (Exception e)
            {
                // A failure raises the error count and publishes a reduced state instead of
                // throwing, since nothing awaits this async void method.
                DowngradeConnection();
                SendOldStateOrUnknown();
                _logger.Error(e, "Ошибка обновления пеленга");
            }
            finally
            {
                // Runs after success and failure alike, then clears the flag so the next tick may
                // poll.
                _targets.OnRequestComplete();
                Interlocked.Exchange(ref _pelengRequestNotComplete, 0);
            }
        }


        /// <summary>
        /// Maps the consecutive error count to a connection state: 1 or 2 errors give Downgrade, 3
        /// or more give Disconnected. At 3 errors the Downgrade branch matches first, then the last
        /// check overrides it with Disconnected.
        /// </summary>
        private void DowngradeConnection()
        {
            _connErrors++;
            if (_connErrors > 0 && _connErrors < 1)
            {
                _cuurConn = RdfConnectionState.Connected;
            }

            if (_connErrors >= 1 && _connErrors <= 3)
            {
                _cuurConn = RdfConnectionState.Downgrade;
            }

            if (_connErrors >= 3)
            {
                _cuurConn = RdfConnectionState.Disconnected;
            }
        }

        private void UpgradeConnection()
        {
            _connErrors = 0;
            _cuurConn = RdfConnectionState.Connected;
        }


        private void SendOldStateOrUnknown()
        {
            if (IsDisposed) return;

            // While the connection is Downgrade, the last known device fields are kept and only
            // the connection state changes. In any other state all device fields become Unknown.
            if (_cuurConn == RdfConnectionState.Downgrade)
            {
                CurrentState = new RdfState(_cuurConn,
                    CurrentState.State,
                    CurrentState.SwitchState,
                    CurrentState.WorkMode,
                    CurrentState.SelfControlState);
            }
            else
            {
                CurrentState = new RdfState(_cuurConn,
                    RdfStateEnum.Unknown,
                    RdfSwitchState.Unknown,
                    RdfWorkModeEnum.Unknown,
                    RdfSelfControlState.Unknown);
            }

            _stateSubject.OnNext(CurrentState);
        }

        /// <summary>
        /// Normal and Warning map directly; any other alarm state becomes Error. The three flags
        /// pick the switch, work mode and self-control values, and the new state is published.
        /// </summary>
        public void UpdateState(RdfCommonState result)
        {
            var state = RdfStateEnum.Error;
            switch (result.State)
            {
                case RdfAlarmStateEnum.Normal:
                    state = RdfStateEnum.Normal;
                    break;
                case RdfAlarmStateEnum.Warning:
                    state = RdfStateEnum.Warning;
                    break;
                default:
                    state = RdfStateEnum.Error;
                    break;
            }

            CurrentState = new RdfState(_cuurConn,
                state,
                result.IsEnable
                    ? RdfSwitchState.On
                    : RdfSwitchState.Off,
                result.IsLocalControl
                    ? RdfWorkModeEnum.Local
                    : RdfWorkModeEnum.Remote,
                result.IsSelfControlEnabled
                    ? RdfSelfControlState.Enable
                    : RdfSelfControlState.Disable);

            _stateSubject.OnNext(CurrentState);
        }

        public RdfState CurrentState { get; private set; }

        public IObservable<RdfState> OnStateChanged => _stateSubject;

        public RdfTarget[] CurrentTargets => _targets.Targets;
        public IObservable<RdfTargetAction> OnTargetAction => _targets;
        public RdfTargetFrame[] GetFrames() => _targets.Frames;
        public IObservable<RdfTargetFrame> OnFrameAdd => _targets;
        public IObservable<RdfPelengArrayV2> OnPullRequest => _publisher;

        private const String Cmd = "mTelemetria";
        public Task<RdfTelemetry> ReadTelemetry() => _rdf.Method(Cmd).CallWithResult<RdfTelemetry>();

        public Int32 PelengatorNumber
        {
            get => _pelengatorNumber;
            private set
            {
                // Subscribers are notified only when the number actually changes.
                if (value.Equals(_pelengatorNumber)) return;
                _pelengatorNumber = value;
                _pelegatorNumberSubject.OnNext(value);
            }
        }

        public IObservable<Int32> PelengatorNumberChanged => _pelegatorNumberSubject;

        public async Task<RdfConfig> ReadConfig()
        {
            var result = await _rdf.Property("pChannelConfigs").Read<RdfConfig>();
            // Set before the loop because GetBrushKey uses it for each channel's brush key.
            PelengatorNumber = result.PelengatorNumber;
            foreach (var channel in result.Channels)
            {
                channel.ChannelBrushKey = RdfAppConfig.GetBrushKey(channel.ChannelNumber, PelengatorNumber);
            }
            return result;
        }

        public Task WriteConfig(RdfConfig value)
        {
            foreach (var conf in value.Channels)
            {
                // Brush keys are stored locally per channel and pelengator number before the
                // config is written to the device.
                RdfAppConfig.SetBrushKey(conf.ChannelNumber, PelengatorNumber, conf.ChannelBrushKey);
            }
            return _rdf.Property("pChannelConfigs").Write(value);
        }

        public Task<AntennTypeEnum> GetAntennType()
        {
            // Returns Ecp5ant without asking the device.
            return Task.Factory.StartNew(() => AntennTypeEnum.Ecp5ant);
        }

        private const String SelfControlCmd = "mStateChanAndAnt";

        public async Task<IRdfSelfControlData> GetSelfControlState()
        {
            var result = await _rdf.Method(SelfControlCmd).CallWithResult<RdfSelfControlData>();
            return result;
        }

        private const String StartSelfControlCmd = "mRunSelfControl";

        public Task RunSelfControl()
        {
            return _rdf.Method(StartSelfControlCmd).Call();
        }

        public async Task<RdfIntrfaceVersion> GetVersion()
        {
            try
            {
                var result = await _rdf.Property("pInterfaceVersion").Read();
                // Only the enum name Version_2_0 gives 2.0; any other name gives 1.0.
                switch (((EnumInstance)result).EnumName)
                {
                    case "Version_2_0":
                        return RdfIntrfaceVersion.Version_2_0;
                    default:
                        return RdfIntrfaceVersion.Version_1_0;
                }
            }
            catch (FailException e)
            {
                // A device without the pInterfaceVersion property is treated as version 1.0; all
                // other failures are rethrown.
                if (e.ResultCode.getAsOuroborosCode() == eURBResultCode.resNoSuchProperty)
                {
                    return RdfIntrfaceVersion.Version_1_0;
                }

                throw;
            }
        }

        public async Task<IRdfFileUpload> GetFileUploadIfc()
        {
            // Returns the cached interface when there is one. A null result for older versions is
            // not cached, so the version is read again on the next call.
            if (_fileUploadIfc != null) return _fileUploadIfc;

            var version = await GetVersion();

            if (version < RdfIntrfaceVersion.Version_2_0) return null;

            _fileUploadIfc = new RdfFileUpload(_rdf);
            // Pushed so that the upload interface is disposed together with the driver.
            _handlers.Push((IDisposable)_fileUploadIfc);

            return _fileUploadIfc;

        }
    }
}
