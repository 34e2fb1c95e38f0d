/*
 * Shows a beacon's configured and detected signal-id codes and their times as display strings, and
 * turns the detected result into six boolean state flags for binding. The three update methods
 * each take a sample. An error sample puts placeholder text in place of real values. The
 * detected-code update first checks the beacon's complex state and falls to an off state when it
 * is not following. IsVisible switches all three samplers on or off together, and Load and Save
 * keep only that visibility in the profile. Dispose runs its body once, disposing the samplers and
 * cancelling the token source.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using CommonKit;
using Net.Services.Beacons;
using Net.Services.FFMRev2;
using Net.Services.Rcu;
using ElbeBex.Core;
using ElbeBex.Core.Config;
using ElbeBex.Core.Profiles;
using ElbeBex.RcuV2.Annotations;

namespace ElbeBex.RcuV2
{
    public partial class FfmSidCodeViewModel : Screen, IWidget
    {
        /// <summary>
        /// Beacon whose complex status gates UpdateRtt: unless its state is Fllow, the detected
        /// values are blanked and the state becomes Off.
        /// </summary>
        [NotNull] private readonly IFfmBeacon _ffm;
        /// <summary>
        /// The three samplers are enabled and disabled as a group by IsVisible and are disposed
        /// together in Dispose.
        /// </summary>
        private readonly CallbackSampler<SISCodeResult> _rttSampler;
        private readonly CallbackSampler<SigIdConfig> _sidConfig;
        private readonly CallbackSampler<SIDAlrmEn> _sidAlarmConfig;
        /// <summary>
        /// Cancelled in Dispose, not disposed there.
        /// </summary>
        private readonly CancellationTokenSource _cancel;
        private bool _isVisible;
        private string _configId;
        private string _detectedId;
        private string _detectedTime;
        private string _configTime;
        private string _description;

        /// <summary>
        /// Goes through the IsVisible setter, so hiding the widget also disables the three
        /// samplers.
        /// </summary>
        public void DisabeWidget()
        {
            IsVisible = false;
        }

        public string Description
        {
            get { return _description; }
            set
            {
                // Equal values return early here and in every setter below, so bindings get a
                // change notification only on a real change.
                if (value == _description)
                    return;
                _description = value;
                NotifyOfPropertyChange(() => Description);
            }
        }

        /// <summary>
        /// AbsenceTime is read as milliseconds. For example, 90000 becomes 1 minute 30 seconds
        /// through FormatTime.
        /// </summary>
        private void UpdateSidAlarmConfig(Sample<SIDAlrmEn> cfg)
        {
            if (cfg.IsError)
            {
                ConfigTime = FormatTime(null);
                return;
            }

            ConfigTime = FormatTime(TimeSpan.FromMilliseconds(cfg.Value.Link.AbsenceTime));
        }

        /// <summary>
        /// Null fills both slots of the zero format with "?". Otherwise minutes come from
        /// TotalMinutes cut to an int and seconds from the Seconds part. For example, 125 s gives 2
        /// and 5, and 3725 s gives 62 and 5 because hours fold into minutes.
        /// </summary>
        private string FormatTime(TimeSpan? timeSpan)
        {
            if (timeSpan == null)
                return string.Format(RS.FfmSidCodeViewModel_FormatTime_Zero, "?", "?");
            return string.Format(RS.FfmSidCodeViewModel_FormatTime_Norm, (int) timeSpan.Value.TotalMinutes,
                timeSpan.Value.Seconds);
        }

        /// <summary>
        /// Pads to four characters with '_' and then puts a space between characters. For example,
        /// "12" gives "1 2 _ _". Longer codes are not cut, so "12345" gives "1 2 3 4 5".
        /// </summary>
        private string FormatCodeId(string valueCode)
        {
            return string.Join(" ", valueCode.PadRight(4, '_').Select(c => c.ToString()));
        }

        private void UpdateSidConfig(Sample<SigIdConfig> cfg)
        {
            if (cfg.IsError)
            {
                // Shown as "? ? ? ?", which sets a failed read apart from the "- - - -" of the off
                // state.
                ConfigId = FormatCodeId("????");
                return;
            }

            ConfigId = FormatCodeId(cfg.Value.Code);
        }

        /// <summary>
        /// The checks run in a fixed order: beacon not following, then sample error, then alarm
        /// classification. Each early branch sets its own placeholder texts and state and returns.
        /// </summary>
        private void UpdateRtt(Sample<SISCodeResult> rtt)
        {
            // Any null link in this chain counts as not Fllow, so a beacon without status yet
            // shows Off.
            if (_ffm?.ComplexStatus?.Value?.Value?.State != ComplexStateEnum.Fllow)
            {
                DetectedId = FormatCodeId("----");
                DetectedTime = FormatTime(null);
                SetState(State.Off);
                return;
            }


            // Sample errors are looked at only while the beacon follows. When it does not, Off
            // wins even if the sample failed.
            if (rtt.IsError)
            {
                DetectedId = FormatCodeId("????");
                SetState(State.ConnectionError);
                DetectedTime = FormatTime(null);
                return;
            }

            // An Id alarm (Yellow or Red) wins over a Link alarm. Both Norm gives Normal, and Zero
            // on either side gives UndefinedCode. If no branch matches, SetState is not called and
            // the earlier flags stay.
            if (rtt.Value.State.Id == AlarmStateEnum.Yellow ||
                rtt.Value.State.Id == AlarmStateEnum.Red)
                SetState(State.CodeError);
            else if (rtt.Value.State.Link == AlarmStateEnum.Yellow ||
                     rtt.Value.State.Link == AlarmStateEnum.Red)
                SetState(State.CodeTimeError);
            else if (
                rtt.Value.State.Id == AlarmStateEnum.Norm &&
                rtt.Value.State.Link == AlarmStateEnum.Norm)
                SetState(State.Normal);
            else if (rtt.Value.State.Id == AlarmStateEnum.Zero ||
                     rtt.Value.State.Link == AlarmStateEnum.Zero)
                SetState(State.UndefinedCode);

            DetectedId = FormatCodeId(rtt.Value.Code);
            // TimePassed is read as seconds, unlike the milliseconds of AbsenceTime in the alarm
            // config.
            DetectedTime = FormatTime(TimeSpan.FromSeconds(rtt.Value.TimePassed));
        }

        private bool _isCodeUndefinedState;

        public bool IsCodeUndefinedState
        {
            get { return _isCodeUndefinedState; }
            set
            {
                if (value == _isCodeUndefinedState)
                    return;
                _isCodeUndefinedState = value;
                NotifyOfPropertyChange(() => IsCodeUndefinedState);
            }
        }

        private bool _isCodeError;

        public bool IsCodeError
        {
            get { return _isCodeError; }
            set
            {
                if (value == _isCodeError)
                    return;
                _isCodeError = value;
                NotifyOfPropertyChange(() => IsCodeError);
            }
        }

        private bool _isCodeTimeError;

        public bool IsCodeTimeError
        {
            get { return _isCodeTimeError; }
            set
            {
                if (value == _isCodeTimeError)
                    return;
                _isCodeTimeError = value;
                NotifyOfPropertyChange(() => IsCodeTimeError);
            }
        }

        private bool _isConnectionError;

        public bool IsConnectionError
        {
            get { return _isConnectionError; }
            set
            {
                if (value == _isConnectionError)
                    return;
                _isConnectionError = value;
                NotifyOfPropertyChange(() => IsConnectionError);
            }
        }

        private bool _isNormal;

        public bool IsNormal
        {
            get { return _isNormal; }
            set
            {
                if (value == _isNormal)
                    return;
                _isNormal = value;
                NotifyOfPropertyChange(() => IsNormal);
            }
        }
        /// <summary>
        /// Each value maps in SetState to exactly one of the six IsXxx flags being true.
        /// </summary>
        private enum State
        {
            Normal,
            UndefinedCode,
            ConnectionError,
            CodeTimeError,
            CodeError,
            Off
        }
        /// <summary>
        /// All six flags are set in every case, so after the call exactly one is true. Each flag
        /// changes and notifies on its own. A listener can briefly see two flags true: going from
        /// Off to Normal, IsNormal becomes true before IsOff becomes false.
        /// </summary>
        private void SetState(State state)
        {
            switch (state)
            {
                case State.Normal:
                    IsCodeUndefinedState = false;
                    IsConnectionError = false;
                    IsCodeTimeError = false;
                    IsCodeError = false;
                    IsNormal = true;
                    IsOff = false;
                    break;
                case State.UndefinedCode:
                    IsCodeUndefinedState = true;
                    IsConnectionError = false;
                    IsCodeTimeError = false;
                    IsCodeError = false;
                    IsNormal = false;
                    IsOff = false;
                    break;
                case State.ConnectionError:
                    IsCodeUndefinedState = false;
                    IsConnectionError = true;
                    IsCodeTimeError = false;
                    IsCodeError = false;
                    IsNormal = false;
                    IsOff = false;
                    break;
                case State.CodeTimeError:
                    IsCodeUndefinedState = false;
                    IsConnectionError = false;
                    IsCodeTimeError = true;
                    IsCodeError = false;
                    IsNormal = false;
                    IsOff = false;
                    break;
                case State.CodeError:
                    IsCodeUndefinedState = false;
                    IsConnectionError = false;
                    IsCodeTimeError = false;
                    IsCodeError = true;
                    IsNormal = false;
                    IsOff = false;
                    break;
                case State.Off:
                    IsCodeUndefinedState = false;
                    IsConnectionError = false;
                    IsCodeTimeError = false;
                    IsCodeError = false;
                    IsNormal = false;
                    IsOff = true;
                    break;
                default:
                    // Only reached for a cast value outside the six named members.
                    throw new ArgumentOutOfRangeException("state", state, null);
            }
        }

        private bool _isOff;

        public bool IsOff
        {
            get { return _isOff; }
            set
            {
                if (value == _isOff)
                    return;
                _isOff = value;
                NotifyOfPropertyChange(() => IsOff);
            }
        }

        public string ConfigId
        {
            get { return _configId; }
            set
            {
                if (value == _configId)
                    return;
                _configId = value;
                NotifyOfPropertyChange(() => ConfigId);
            }
        }

        public string DetectedId
        {
            get { return _detectedId; }
            set
            {
                if (value == _detectedId)
                    return;
                _detectedId = value;
                NotifyOfPropertyChange(() => DetectedId);
            }
        }

        public string ConfigTime
        {
            get { return _configTime; }
            set
            {
                if (value == _configTime)
                    return;
                _configTime = value;
                NotifyOfPropertyChange(() => ConfigTime);
            }
        }

        public string DetectedTime
        {
            get { return _detectedTime; }
            set
            {
                if (value == _detectedTime)
                    return;
                _detectedTime = value;
                NotifyOfPropertyChange(() => DetectedTime);
            }
        }

        /// <summary>
        /// A profile without an entry leaves visibility as it is. A loaded value goes through the
        /// IsVisible setter and so also switches the samplers.
        /// </summary>
        public void Load(IProfile profile)
        {
            var loaded = profile.Get<FfmSidCodeViewModelProfile>();
            if (loaded == null)
                return;
            IsVisible = loaded.IsVisible;
        }

        /// <summary>
        /// Visibility is the only widget state written to the profile.
        /// </summary>
        public void Save(IProfile profile)
        {
            var instanceProfile = new FfmSidCodeViewModelProfile
                                  {
                                      IsVisible = IsVisible
                                  };
            profile.Set(instanceProfile);
        }

        /// <summary>
        /// 0 while live, 1 once Dispose has begun; an int so Interlocked can swap it.
        /// </summary>
        private int _isDisposed;

        public void Dispose()
        {
            // Only the first caller swaps 0 to 1 and goes on; every later or concurrent call
            // returns here.
            if (Interlocked.CompareExchange(ref _isDisposed, 1, 0) == 1)
                return;
            _rttSampler?.Dispose();
            _sidConfig?.Dispose();
            _sidAlarmConfig?.Dispose();
            _cancel.Cancel(false);
        }

        public IObservableCollection<MenuItem> Menu { get; }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (value == _isVisible)
                    return;
                _isVisible = value;
                // The chained assignment gives all three samplers the same enabled value before
                // the change is announced.
                _rttSampler.IsEnabled = _sidAlarmConfig.IsEnabled = _sidConfig.IsEnabled = value;
                NotifyOfPropertyChange(() => IsVisible);
            }
        }

        /// <summary>
        /// Does no work and completes at once with true; the token is not used.
        /// </summary>
        public Task<bool> Init(CancellationToken cancelToken)
        {
            IsInit = true;
            return Task.FromResult(true);
        }

        public bool IsInit { get; private set; }

        private bool _isHightLighted;
        /// <summary>
        /// GetHighlight and LostHighlight only flip this flag through its setter.
        /// </summary>
        public bool IsHighlighted
        {
            get { return _isHightLighted; }
            set
            {
                if (value == _isHightLighted)
                    return;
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
    }
}
