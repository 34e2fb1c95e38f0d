/*
 * Drives a remote-control unit through the Urb driver service. Init opens the device, resolves its
 * Status property and starts a timer that reads the status on each tick while IsPollActive is
 * true. A successful read stores LastStatus, resets the error count and publishes Connected and
 * then the status; a failed read raises the error count and publishes Downgrade or Disconnected.
 * ChangeSettingsMode and Switch call the device's changeMode and control methods. Init must run
 * before the other calls.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using NLog;

namespace ElbeBex.UrbNet
{
    public class RcuDriver : IRcuDriver, IAsyncDisposable
    {
        /// <summary>
        /// Status and Connection hand these subjects out directly, so subscribers see only values
        /// published after they subscribe.
        /// </summary>
        private readonly Subject<ComplexStatus> _statusSubject = new Subject<ComplexStatus>();
        private readonly Subject<ConnectionStateEnum> _connSubject = new Subject<ConnectionStateEnum>();
        private readonly Subject<KitStat> _kitStatSubject = new Subject<KitStat>();
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private IDisposable _timerSubscribe;
        private IUrbDriver _urbIfc;
        private IUrbProperty _statusProp;
        private const int DowngradeCount = 2;
        private int _errorCount = 0;
        private ConnectionStateEnum _connectionState;
        private ComplexStatus _complexStatus;
        private IUrbMethod _changeMode;
        /// <summary>
        /// Holds 1 while a poll is in flight and 0 otherwise. It is swapped with Interlocked so
        /// that overlapping timer ticks are skipped rather than stacked.
        /// </summary>
        private int _busy;
        private async void UpdateComplexState()
        {
            // For example, with a 1 s period and a 3 s read started at 0 s, the ticks at 1 s and 2
            // s return here.
            if (Interlocked.CompareExchange(ref _busy, 1, 0) != 0)
            {
                return;
            }
            try
            {
                var cs = _complexStatus;
                var ns = await ReadStatus();
                // The status is stored before Connected is published, so LastStatus is already
                // current when Connection subscribers run.
                _complexStatus = ns;
                ConnectionUpgrade();
                _statusSubject.OnNext(_complexStatus);
            }
            catch (Exception)
            {
                // An exception from the read, or from a subscriber called in OnNext, counts as a
                // failed poll.
                ConnectionDowngrade();
            }
            finally
            {
                // The flag is cleared in finally so that a failed read still lets the next tick
                // poll.
                Interlocked.Exchange(ref _busy, 0);
            }
         }
        /// <summary>
        /// The first two consecutive failures report Downgrade and the third reports Disconnected.
        /// Example: with DowngradeCount 2, errors 1 and 2 give Downgrade and error 3 gives
        /// Disconnected.
        /// </summary>
        private void ConnectionDowngrade()
        {
            if (IsDisposed)
            {
                return;
            }
            _errorCount++;
            _connectionState = _errorCount > DowngradeCount ? ConnectionStateEnum.Disconnected : ConnectionStateEnum.Downgrade;
            _connSubject.OnNext(_connectionState);
        }
        private void ConnectionUpgrade()
        {
            if (IsDisposed)
            {
                return;
            }
            _errorCount = 0;
            _connectionState = ConnectionStateEnum.Connected;
            _connSubject.OnNext(_connectionState);
        }
        public async Task Init(string devicePath, TimeSpan timeout)
        {
            DevicePath = devicePath;
            IsPollActive = true;
            _urbIfc = UrbNetService.Instance.CreateService<IUrbDriver>();
            await _urbIfc.Init(devicePath, "RCU_C");
            _statusProp = _urbIfc.Property("Status");
            // The first tick comes after 1 ms and then one comes every timeout. Clearing
            // IsPollActive pauses polling without stopping the timer.
            _timerSubscribe = Observable.Timer(TimeSpan.FromMilliseconds(1),timeout)
                .Where(_ => IsPollActive)
                .Subscribe(_ => UpdateComplexState());            
        }

        public string DevicePath { get; private set; }
        public IObservable<ComplexStatus> Status { get { return _statusSubject; } }
        public IObservable<ConnectionStateEnum> Connection { get { return _connSubject; } }
        public ConnectionStateEnum LastConnectionState { get { return _connectionState; } }
        /// <summary>
        /// Reads the property directly and bypasses the busy flag, so a call here can overlap a
        /// poll.
        /// </summary>
        public Task<ComplexStatus> ReadStatus()
        {
            return _statusProp.Read<ComplexStatus>();
        }
        public ComplexStatus LastStatus
        {
            get { return _complexStatus; }
        }

        public bool IsPollActive { get; set; }
        /// <summary>
        /// Needs a valid last polled status. Rc with enable sends mService, Rc without enable sends
        /// mRemoteControl, no Rc with enable sends mDebug, and otherwise it sends mLocalControl. A
        /// nonzero reply counts as success.
        /// </summary>
        public async Task<bool> ChangeSettingsMode(bool enable)
        {
            if (_complexStatus == null)
            {
                return false;
            }
            if (!_complexStatus.IsValid)
            {
                return false;
            }
            _changeMode = _changeMode ?? _urbIfc.Method("changeMode");
            if (_complexStatus.Rc && enable)
            {
                var ret = await _changeMode.CallWithArgs<int>("mService");
                return ret != 0;
            }
            if (_complexStatus.Rc && !enable)
            {
                var ret = await _changeMode.CallWithArgs<int>("mRemoteControl");
                return ret != 0;
            }
            if (!_complexStatus.Rc && enable)
            {
                var ret = await _changeMode.CallWithArgs<int>("mDebug");
                return ret != 0;
            }
            if (!_complexStatus.Rc && !enable)
            {
                var ret = await _changeMode.CallWithArgs<int>("mLocalControl");
                return ret != 0;
            }
            return false;
        }

        /// <summary>
        /// Sends cOn1, cOn2 or cOff, and a false reply returns false at once. With
        /// waitDeviceSwitched, it reads Status every 2 s until a valid status shows On or Off, and
        /// it retries a timed-out read at once.
        /// </summary>
        public async Task<bool> Switch(SwitchCommand cmd, bool waitDeviceSwitched = false)
        {
            bool result = false;
            switch (cmd)
            {
                case SwitchCommand.SwitchOn1:
                    result = await _urbIfc.Method("control").CallWithArgs<bool>("cOn1");
                    break;
                case SwitchCommand.SwitchOn2:
                    result = await _urbIfc.Method("control").CallWithArgs<bool>("cOn2");
                    break;
                case SwitchCommand.SwitchOff:
                    result = await _urbIfc.Method("control").CallWithArgs<bool>("cOff");
                    break;
                default:
                    throw new ArgumentOutOfRangeException("cmd");
            }
            if (!result)
            {
                return false;
            }
            if (waitDeviceSwitched)
            {
                while (true)
                {
                    try
                    {
                        var stat = await ReadStatus();
                        if (stat.IsValid)
                        {
                            if (stat.State.Value == ComplexStateEnum.On ||
                                stat.State.Value == ComplexStateEnum.Off)
                            {
                                break;
                            }
                        }
                        await Task.Delay(2000);
                    }
                    catch (TimeoutException)
                    {}
                }
            }
            return true;
        }

        public bool IsDisposed { get; set; }
        /// <summary>
        /// IsDisposed is set before the subjects are disposed, so ticks already running stop
        /// publishing.
        /// </summary>
        public async Task DisposeAsync()
        {
            _logger.Trace(string.Format("{0} disposing async", this));

            IsDisposed = true;
            _statusSubject.Dispose();
            _connSubject.Dispose();
            _kitStatSubject.Dispose();
            
            // Both fields stay null if Init never ran, hence the checks.
            if (_timerSubscribe != null)
            {
                _timerSubscribe.Dispose();
            }
            if (_urbIfc != null)
            {
                await _urbIfc.DisposeAsync();
            }
            IsDisposed = true;
        }
    }
} 
