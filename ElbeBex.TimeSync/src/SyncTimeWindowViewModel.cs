/*
 * Drives a window that shows a device's real-time clock next to the local clock and can write a
 * new time to the device. Init resolves the device name, connects an RTC driver and starts a
 * one-second timer. Each tick calls UpdateTime, which reads the device clock and formats both
 * times, unless an earlier read is still running. Sync writes the current local time, and SyncUser
 * writes the user-chosen time and then reads it back. Both clear the status flags first and set
 * IsSuccess from the outcome. Closing the window disposes the timer.
 */
using System;
using System.ComponentModel.Composition;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Caliburn.Micro;
using ElbeBex.UrbNet;
using NLog;
using ElbeBex.View;

namespace ElbeBex.TimeSync {
    /// <summary>
    /// NonShared, so each IoC.Get returns a new instance with its own driver and timer.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class SyncTimeWindowViewModel : Screen {
        private readonly IWindowManager _windowManager;
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private IRtcDriver _rtc;
        private IDisposable _timer;
        /// <summary>
        /// True while UpdateTime awaits a read; ticks that arrive meanwhile are dropped, so reads
        /// never overlap.
        /// </summary>
        private bool _isBusy;

        [ImportingConstructor]
        public SyncTimeWindowViewModel(IWindowManager windowManager) {
            _windowManager = windowManager;
            DisplayName = RS.SyncTimeWindowViewModel_SyncTimeWindowViewModel_ClockSync;
            ResetState();
            UserDate = DateTime.Now;
        }

        /// <summary>
        /// Closing is always allowed, after returning to the shell and stopping the ticks; _timer
        /// stays null if Init failed before reaching the timer step.
        /// </summary>
        public override void CanClose(Action<bool> callback) {
            IoC.Get<IWindowManager>().BackToShell();
            if (_timer != null)
                _timer.Dispose();
            callback(true);
        }

        /// <summary>
        /// Being async void, Init catches its own exceptions, logs them and shows an error dialog
        /// instead of propagating them; Sync, SyncUser and UpdateTime all use the _rtc assigned
        /// here.
        /// </summary>
        public async void Init(DeviceInfo info) {
            try {
                Subject = await UrbNetServiceHelper.GetDeviceFullName(UrbNetService.Instance, info.VirtualPath);
                _rtc = UrbNetHelper.GetRtc(UrbNetService.Instance);
                await _rtc.Init(info.VirtualPath);
                // The first tick comes after 1 ms and then one every second; if a read takes 1.5
                // s, the tick at 1 s is skipped because _isBusy is still true, and the tick at 2 s
                // proceeds.
                _timer = Observable.Timer(TimeSpan.FromMilliseconds(1), TimeSpan.FromSeconds(1))
                    .Where(_ => !_isBusy)
                    .Subscribe(_ => UpdateTime());
            } catch(Exception ex) {
                _logger.Error(ex, $"Ошибка при подключении к устройству {info}");
                _windowManager.ShowError(RS.SyncTimeWindowViewModel_Init_ErrorCaption, RS.SyncTimeWindowViewModel_Init_ErrorMessage, ex);
            }
        }

        public string LocalDate {
            get { return _localDate; }
            set {
                if (value.Equals(_localDate)) return;
                _localDate = value;
                NotifyOfPropertyChange(() => LocalDate);
            }
        }

        public string RemoteDate {
            get { return _remoteDate; }
            set {
                if (value.Equals(_remoteDate)) return;
                _remoteDate = value;
                NotifyOfPropertyChange(() => RemoteDate);
            }
        }

        public string Subject {
            get { return _subject; }
            set {
                if (value == _subject) return;
                _subject = value;
                NotifyOfPropertyChange(() => Subject);
            }
        }

        /// <summary>
        /// Writes the local time as of the call; the next tick then shows the device's new time. A
        /// failure is only logged and leaves IsSuccess false.
        /// </summary>
        public async void Sync() {
            ResetState();
            try {
                await _rtc.WriteDateTime(DateTime.Now);
                IsSuccess = true;
            } catch(Exception ex) {
                _logger.Error(ex, string.Format(RS.SyncTimeWindowViewModel_Sync_SyncError));
                IsSuccess = false;
            }
        }

        public DateTime UserDate {
            get { return _userDate; }
            set {
                if (value.Equals(_userDate)) return;
                _userDate = value;
                NotifyOfPropertyChange(() => UserDate);
            }
        }

        public async void SyncUser() {
            ResetState();
            try {
                await _rtc.WriteDateTime(UserDate);
                // Reads the time back so the editor shows what the device actually stored.
                UserDate = await _rtc.ReadDateTime();
                IsSuccess = true;
            } catch(Exception ex) {
                _logger.Error(ex, string.Format(RS.SyncTimeWindowViewModel_SyncUser_SyncError));
                IsSuccess = false;
            }
        }

        /// <summary>
        /// Clears both error flags, then sets at most one of them according to the exception type;
        /// the format-specific catch comes before the general one, so a format problem is not
        /// reported as a network error.
        /// </summary>
        private async void UpdateTime() {
            _isBusy = true;
            IsFormatError = false;
            IsNetworkError = false;
            try {
                var rtcDate = await _rtc.ReadDateTime();
                // Both times use the same sortable 24-hour pattern, so the two displayed strings
                // line up character by character.
                RemoteDate = rtcDate.ToString("yyyy-MM-dd HH:mm:ss");
                LocalDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                IsNetworkError = false;
            } catch(RtcDeviceTimeFormatException ex) {
                IsNetworkError = false;
                IsFormatError = true;
                _logger.Error(ex, @"В устройстве неправильный формат времени");
            } catch(Exception ex) {
                IsFormatError = false;
                IsNetworkError = true;
                _logger.Error(ex, "Ошибка обновления дата/времени");
            } finally {
                _isBusy = false;
            }
        }

        /// <summary>
        /// Because the setters skip unchanged values, only flags that were true raise a
        /// notification here.
        /// </summary>
        private void ResetState() {
            IsFormatError = false;
            IsNetworkError = false;
            IsSuccess = false;
        }

        /// <summary>
        /// Only UpdateTime sets this flag or IsNetworkError to true; IsSuccess becomes true only
        /// after a successful write in Sync or SyncUser.
        /// </summary>
        public bool IsFormatError {
            get { return _isFormatError; }
            set {
                if (value.Equals(_isFormatError)) return;
                _isFormatError = value;
                NotifyOfPropertyChange(() => IsFormatError);
            }
        }

        public bool IsNetworkError {
            get { return _isNetworkError; }
            set {
                if (value.Equals(_isNetworkError)) return;
                _isNetworkError = value;
                NotifyOfPropertyChange(() => IsNetworkError);
            }
        }

        public bool IsSuccess {
            get { return _isSuccess; }
            set {
                if (value.Equals(_isSuccess)) return;
                _isSuccess = value;
                NotifyOfPropertyChange(() => IsSuccess);
            }
        }

        private string _localDate;
        private string _remoteDate;
        private string _subject;
        private bool _isSuccess;
        private bool _isNetworkError;
        private bool _isFormatError;
        private DateTime _userDate;
    }
}
