/*
 * Drives an external serial-port indicator that shows one rating for each of two monitored
 * devices. Two Rx timers deliver their ticks on this object's dispatcher and share the state
 * object. The send timer fires every 4 s: it reconnects whichever device or port last failed,
 * reads each driver's last status, maps it to a panel state and writes a framed ASCII packet. The
 * sound timer beeps when the last update found an error. The public setters and RunTest queue
 * their work onto the dispatcher, where VerifyAccess enforces the owner thread; RunTest pauses the
 * send timer while it cycles through fixed state pairs.
 */
using System;
using System.Dynamic;
using System.Text;
using System.Windows.Threading;
using Tormeno.Net;
using Newtonsoft.Json;
using NLog;
using System.Reactive.Linq;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;

namespace ElbeBex.UrbNet
{
    public class IndicationPanel : DispatcherObject, IDisposable
    {
        /// <summary>
        /// Refresh interval handed to each driver's Init.
        /// </summary>
        private readonly TimeSpan _updateTime = TimeSpan.FromSeconds(2);
        /// <summary>
        /// Frame delimiters: byte 10 (LF) is written before each packet and byte 13 (CR) after it.
        /// </summary>
        private readonly byte[] _startStopBytes = {10, 13};
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private SerialPort _port;
        /// <summary>
        /// State returned by State; its error flags decide which reconnects the next tick attempts,
        /// and its stored path and port name are what those reconnects reuse.
        /// </summary>
        private readonly IndicationPanelStateInfo _currentInfo = new IndicationPanelStateInfo();

        private IRcuDriver _rcu1;
        private IRcuDriver _rcu2;

        /// <summary>
        /// Reentrancy guard for UpdateTick, because an awaited reconnect can leave one tick
        /// unfinished when the next one fires.
        /// </summary>
        private bool _isBusy;
        private readonly IDisposable _sendTimer;

        private bool _enableSound;
        private IDisposable _soundTimer;

        public IndicationPanel ()
        {
            _currentInfo.Id = Guid.NewGuid().ToString();

            // First tick comes after 100 ms, then every 4 s. Ticks are dropped while a previous
            // tick is still running or a test is in progress.
            _sendTimer = Observable.Timer(TimeSpan.FromMilliseconds(100), TimeSpan.FromSeconds(4))
                .ObserveOn(new DispatcherSynchronizationContext(Dispatcher))
                .Where(_ => !_isBusy && !_currentInfo.IsTestEnabled)
                .Subscribe(_ => UpdateTick ());

            // Fires every 10 s but only plays while an error has armed the alarm; PlaySound
            // disarms it, so the beeps repeat only while update ticks keep re-arming it.
            _soundTimer = Observable.Timer(TimeSpan.FromMilliseconds(100), TimeSpan.FromSeconds(10))
                .ObserveOn(new DispatcherSynchronizationContext(Dispatcher))
                .Where(_=> _enableSound)
                .Subscribe (_ => PlaySound ());
        }

        /// <summary>
        /// Sends six fixed state pairs one second apart. IsTestEnabled stops the send timer from
        /// overwriting them. The sleeps run on a pool thread so the dispatcher stays free between
        /// sends. Any exception sets IsTestError, and finally resumes periodic updates.
        /// </summary>
        public async Task RunTest ()
        {
            _currentInfo.IsTestEnabled = true;
            try
            {
                _currentInfo.IsTestError = false;
                await Dispatcher.InvokeAsync(() => InternalSend(IndicationPanelState.Ok, IndicationPanelState.Error));
                await Task.Factory.StartNew(() => Thread.Sleep(1000));
                await Dispatcher.InvokeAsync(() => InternalSend(IndicationPanelState.Warning, IndicationPanelState.Warning));
                await Task.Factory.StartNew(() => Thread.Sleep(1000));
                await Dispatcher.InvokeAsync(() => InternalSend(IndicationPanelState.Error, IndicationPanelState.Ok));
                await Task.Factory.StartNew(() => Thread.Sleep(1000));
                await Dispatcher.InvokeAsync(() => InternalSend(IndicationPanelState.Unknown, IndicationPanelState.Ok));
                await Task.Factory.StartNew(() => Thread.Sleep(1000));
                await Dispatcher.InvokeAsync(() => InternalSend(IndicationPanelState.Ok, IndicationPanelState.Unknown));
                await Task.Factory.StartNew(() => Thread.Sleep(1000));
                await Dispatcher.InvokeAsync(() => InternalSend(IndicationPanelState.Off, IndicationPanelState.Off));
                await Task.Factory.StartNew(() => Thread.Sleep(1000));
                _currentInfo.IsTestError = false;
            }
            catch (Exception)
            {
                _currentInfo.IsTestError = true;
            }
            finally
            {
                _currentInfo.IsTestEnabled = false;
            }
        }

        private void PlaySound ()
        {
            // Five 400 Hz beeps of 500 ms each run synchronously on the dispatcher thread, about
            // 2.5 s in total.
            for (var i = 0; i < 5; i++) Console.Beep (400, 500);
            _enableSound = false;
        }

        private void SuccessSound()
        {
            _enableSound = false;
        }

        private void ErrorSound ()
        {
            _enableSound = true;
        }

        /// <summary>
        /// Fetched through Dispatcher.Invoke, so callers on other threads read the field on the
        /// owner thread.
        /// </summary>
        public IndicationPanelStateInfo State => Dispatcher.Invoke(() => _currentInfo);

        /// <summary>
        /// Skips a tick if a previous tick has not yet finished; _isBusy is cleared in finally even
        /// when sending fails.
        /// </summary>
        private async void  UpdateTick()
        {
            if (_isBusy) return;
            _isBusy = true;

            VerifyAccess();

            try
            {
                // Only directions that failed and still have a path are retried; a null path means
                // the direction was cleared. The awaited tasks finish when the setter reaches its
                // first await, so the reconnect may still be running afterwards.
                if (_currentInfo.IsDirection1Error && _currentInfo.Direction1Path != null) await SetDirection1(_currentInfo.Direction1Path);
                if (_currentInfo.IsDirection2Error && _currentInfo.Direction2Path != null) await SetDirection2(_currentInfo.Direction2Path);
                // IsSerialPortError is also set by InternalSend when the port is closed, so a
                // closed port is reopened here on the next tick.
                if (_currentInfo.SerialPortName != null && _currentInfo.IsSerialPortError) await SetSerialPort(_currentInfo.SerialPortName);

                // States come from whichever drivers the fields hold right now, possibly ones
                // still initialising.
                var state1 = GetState(_rcu1);
                var state2 = GetState(_rcu2);

                // A closed port makes InternalSend return without throwing, so the states below
                // are still recorded and IsSendPacketError is cleared; only IsSerialPortError
                // reports that case.
                InternalSend(state1, state2);

                _currentInfo.Direction1State = state1;
                _currentInfo.Direction2State = state2;
                _currentInfo.IsSendPacketError = false;

                // An error on either direction arms the alarm; otherwise the alarm is disarmed.
                if (state1 == IndicationPanelState.Error || state2 == IndicationPanelState.Error) ErrorSound();
                else SuccessSound();
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Ошибка посылки состояния индикации по порту подключения {_currentInfo.SerialPortName}");
                _currentInfo.IsSendPacketError = true;
            }
            finally
            {
                _isBusy = false;
            }

        }

        /// <summary>
        /// Any missing, disconnected or invalid source maps to Unknown. A device in Off or
        /// OffAction rated Warning is not treated as off and falls through to Warning.
        /// </summary>
        private static IndicationPanelState GetState(IRcuDriver rcu)
        {
            if (rcu == null) return IndicationPanelState.Unknown;
            if (rcu.LastConnectionState == ConnectionStateEnum.Disconnected) return IndicationPanelState.Unknown;
            if (rcu.LastStatus == null) return IndicationPanelState.Unknown;
            if (!rcu.LastStatus.IsValid) return IndicationPanelState.Unknown;
            // An off or switching-off device state rated Ok means the device is switched off, so it lights
            // Off rather than Ok.
            if ((rcu.LastStatus.State.Value == ComplexStateEnum.OffAction || rcu.LastStatus.State.Value == ComplexStateEnum.Off) &&
                rcu.LastStatus.Raiting.Value == RatingEnum.Ok) return IndicationPanelState.Off;
            switch (rcu.LastStatus.Raiting.Value)
            {
                case RatingEnum.None: return IndicationPanelState.Unknown;
                case RatingEnum.Ok: return IndicationPanelState.Ok;
                case RatingEnum.Warning: return IndicationPanelState.Warning;
                case RatingEnum.Fail: return IndicationPanelState.Error;
                case RatingEnum.Alarm: return IndicationPanelState.Error;
                // An unlisted rating throws; inside UpdateTick this is caught and reported as a
                // send error.
                default: throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Runs on the dispatcher as async void. A failure sets IsDirection1Error so that the next
        /// tick retries with the stored path.
        /// </summary>
        private async void InternalSetDirection1(string devicePath)
        {
            VerifyAccess();
            try
            {
                // The path is stored first, so a retry has it even if connecting fails.
                _currentInfo.Direction1Path = devicePath;
                // The old driver is disposed but the field is kept until replaced or cleared by a
                // null path, so GetState may still read it if this fails.
                if (_rcu1 != null) await _rcu1.DisposeAsync();
                if (devicePath == null) { _rcu1 = null; return; }
                var di = await UrbNetHelper.GetMap(UrbNetService.Instance).GetDevice(devicePath);
                _currentInfo.Direction1DeviceTitle = di.DisplayName;
                _rcu1 = UrbNetHelper.GetRcu(UrbNetService.Instance);
                await _rcu1.Init(devicePath, _updateTime);
                _currentInfo.IsDirection1Error = false;
            }
            catch (Exception e)
            {
                _currentInfo.IsDirection1Error = true;
                _logger.Error(e, $"Ошибка подключения устройства {devicePath} к панели индикации по порту {_currentInfo.SerialPortName}");
            }

        }

        /// <summary>
        /// Opens the port at 9600 baud, 8N1, ASCII, after disposing any previous port. A failure
        /// sets IsSerialPortError, and the next tick retries with the stored name.
        /// </summary>
        private void InternalSetSerialPort (string serialPort)
        {
            VerifyAccess();
            try
            {
                _currentInfo.SerialPortName = serialPort;
                if (_port != null) _port.Dispose();
                _port = new SerialPort (serialPort, 9600, Parity.None, 8, StopBits.One)
                {
                    Encoding = Encoding.ASCII
                };
                _port.Open();
                _currentInfo.IsSerialPortError = false;
                _logger.Trace("Подключен внешний индикатор по {0}", serialPort);
            }
            catch (Exception e)
            {
                _currentInfo.IsSerialPortError = true;
                _logger.Error(e, "Ошибка подключения внешнего индикатора.");
            }
        }

        /// <summary>
        /// For (Ok, Warning) the bytes are LF, then "IP:{d1:ok,d2:warn}", then CR.
        /// </summary>
        private void InternalSend(IndicationPanelState rating1, IndicationPanelState rating2)
        {
            VerifyAccess();

            // A missing or closed port only sets the flag and returns, so the next tick's
            // reconnect branch reopens it.
            if (_port == null || !_port.IsOpen)
            {
                _currentInfo.IsSerialPortError = true;
                _logger.Warn("Порт не открыт");
                return;
            }

            var r1 = GetStringFromEnum(rating1);
            var r2 = GetStringFromEnum(rating2);

            var str = "IP:{d1:" + r1 + ",d2:" + r2 + "}";
            _logger.Trace($"Отправлена индикация состояния по порту {_currentInfo.SerialPortName}: {str}");

            var data = Encoding.ASCII.GetBytes(str);

            _port.Write(_startStopBytes, 0, 1);
            _port.Write(data, 0, data.Length);
            _port.Write(_startStopBytes, 1, 1);
        }

        /// <summary>
        /// These tokens are the wire values written inside the packet.
        /// </summary>
        private static string  GetStringFromEnum(IndicationPanelState rating)
        {
            switch (rating)
            {
                case IndicationPanelState.Unknown: return "unkn";
                case IndicationPanelState.Ok: return "ok";
                case IndicationPanelState.Warning: return "warn";
                case IndicationPanelState.Error: return "error";
                case IndicationPanelState.Off: return "off";
                default: throw new ArgumentOutOfRangeException(nameof(rating));
            }
        }

        /// <summary>
        /// The timers are stopped first so no tick runs against a disposed port. The drivers are
        /// disposed asynchronously, and that may still be running after Dispose returns.
        /// </summary>
        public async void Dispose ()
        {
            _sendTimer.Dispose();
            _soundTimer.Dispose ();
            if (_port != null) _port.Dispose();

            if (_rcu1 != null) await _rcu1.DisposeAsync();
            if (_rcu2 != null) await _rcu2.DisposeAsync();

        }

        /// <summary>
        /// Returns the dispatcher operation's task. It completes when InternalSetDirection1 reaches
        /// its first await, not when the device is connected.
        /// </summary>
        public Task SetDirection1(string devicePath)
        {
            return Dispatcher.InvokeAsync(() => InternalSetDirection1(devicePath)).Task;
        }

        /// <summary>
        /// Same steps as InternalSetDirection1, for the second driver, which feeds d2 in the
        /// packet.
        /// </summary>
        private async void InternalSetDirection2(string devicePath)
        {
            VerifyAccess();
            try
            {
                _currentInfo.Direction2Path = devicePath;
                if (_rcu2 != null) await _rcu2.DisposeAsync();
                if (devicePath == null) { _rcu2 = null; return; }
                var di = await UrbNetHelper.GetMap(UrbNetService.Instance).GetDevice(devicePath);
                _currentInfo.Direction2DeviceTitle = di.DisplayName;
                _rcu2 = UrbNetHelper.GetRcu(UrbNetService.Instance);
                await _rcu2.Init(devicePath, _updateTime);
                _currentInfo.IsDirection2Error = false;
            }
            catch (Exception e)
            {
                _currentInfo.IsDirection2Error = true;
                _logger.Error(e, $"Ошибка подключения устройства {devicePath} к панели индикации по порту {_currentInfo.SerialPortName}");
            }
        }

        /// <summary>
        /// InternalSetSerialPort has no awaits, so this task completes only after the open attempt
        /// has finished.
        /// </summary>
        public Task SetSerialPort(string serialPort)
        {
            return Dispatcher.InvokeAsync(() => InternalSetSerialPort(serialPort)).Task;
        }

        public Task SetDirection2(string devicePath)
        {
            return Dispatcher.InvokeAsync(() => InternalSetDirection2(devicePath)).Task;
        }
    }
}
