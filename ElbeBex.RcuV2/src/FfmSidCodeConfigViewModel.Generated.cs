/*
 * Presents and edits the SID code settings of an FFM device. It reads two device configs, the SID
 * config and the SID alarm config, into bindable properties and writes the user's values back.
 * UpdateConfigAsync is the only reader, and Init, UpdateConfig, the config-changed handler,
 * SaveConfig and ResetToDefault all end in it. The shared _internalChanges flag tells property
 * setters whether a value came from the device or from the user, so only user edits set HasChanges
 * and enable saving. When more than one FFM channel is enabled, the reader marks the widget
 * unavailable and forces SID control off on the device.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Resources;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using KellermanSoftware.CompareNetObjects;
using MahApps.Metro.Controls;
using MahApps.Metro.IconPacks;
using Net.Services;
using Net.Services.FFMRev2;
using NLog;
using ElbeBex.Core;
using ElbeBex.Core.Config;
using ElbeBex.Core.Profiles;
using ElbeBex.RcuV2.Annotations;
using ElbeBex.View;

namespace ElbeBex.RcuV2
{
    /// <summary>
    /// Caliburn.Micro screen that also acts as a widget. It keeps its visibility in profiles and
    /// reloads itself when an FfmConfigChangedEvent names its device.
    /// </summary>
    public class FfmSidCodeConfigViewModel : Screen, IWidget, ISupportProfiles, IDisposable, IHandle<FfmConfigChangedEvent>
    {
        #region Fields

        /// <summary>
        /// Device access used for every read and write; its VirtualPath also names the device in
        /// log lines and filters incoming change events.
        /// </summary>
        private readonly IFfmRev2 _ffm;

        private int _kamMax;

        private int _kamMin;

        [NotNull]
        private readonly IAuthService _authService;

        [NotNull]
        private readonly IMapService _map;

        private CodePageEnum _selectedCodePage;

        private string _idCode;

        private bool _selectedControlItem;

        private int _durationDot;

        private int _durationDotTolerance;

        private int _durationDash;

        private int _symbolIntrervalTolerance;

        private int _symbolIntrerval;

        private int _durationDashTolerance;

        private int _letterInterval;

        private int _letterIntervalDuration;

        private bool _isVisible;

        private bool _canSaveConfig;

        private bool _hasChanges;

        private bool _isBusy;

        private bool _selectedAlarmEnabled;

        private int _absenceTime;

        /// <summary>
        /// Set while values are being loaded from or sent to the device, so property setters skip
        /// marking HasChanges and device-driven updates are not taken for user edits. The load,
        /// save and reset paths clear it in their finally blocks.
        /// </summary>
        private bool _internalChanges;

        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Its token is passed only when UpdateConfig schedules a reload; Dispose disposes it.
        /// </summary>
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();

        #endregion

        #region FfmSidCodeConfigViewModel Constructors

        /// <summary>
        /// Validates the three services and builds the two option lists the view binds to. It then
        /// subscribes to the event aggregator so Handle receives FfmConfigChangedEvent messages;
        /// Dispose undoes the subscription.
        /// </summary>
        public FfmSidCodeConfigViewModel([NotNull] IFfmRev2 ffm, [NotNull] IAuthService authService, [NotNull] IMapService map)
        {
            if (ffm == null)
            {
                throw new ArgumentNullException(nameof(ffm));
            }

            if (authService == null)
            {
                throw new ArgumentNullException(nameof(authService));
            }

            if (map == null)
            {
                throw new ArgumentNullException(nameof(map));
            }

            _ffm = ffm;
            _authService = authService;
            _map = map;

            DisplayName = RS.SidCodeViewModel_SidCodeViewModel_DisplayName;
            // One entry per CodePageEnum value, pairing the value with its display text from
            // FfmRev2Helper, so the list follows the enum without manual upkeep.
            CodePages = new BindableCollection<KeyValuePair<CodePageEnum, string>>(Enum.GetValues(typeof(CodePageEnum)).Cast<CodePageEnum>().Select(c => new KeyValuePair<CodePageEnum, string>(c, FfmRev2Helper.GetDisplayName(c))));
            IoC.Get<IEventAggregator>().Subscribe(
                this
            );

            // Two choices bound to SelectedControlItem: true shows the On text, false the Off
            // text.
            CodeControlItems = new BindableCollection<KeyValuePair<bool, string>>(
                                                                                  new[]
                                                                                  {
                                                                                      new KeyValuePair<bool, string>(true, RS.SidCodeViewModel_SidCodeViewModel_On),
                                                                                      new KeyValuePair<bool, string>(false, RS.SidCodeViewModel_SidCodeViewModel_Off),
                                                                                  }
                                                                                 );
            
            Menu = new BindableCollection<MenuItem>();
        }

        #endregion
        
        #region Properties

        /// <summary>
        /// True when UpdateConfigAsync found more than one of the three channels enabled.
        /// </summary>
        private bool _isNotAvalable;

        /// <summary>
        /// Hides the widget; IsVisible is the value Save(IProfile) persists.
        /// </summary>
        public void DisabeWidget()
        {
            IsVisible = false;
        }

        public bool IsNotAvalable
        {
            get
            {
                return _isNotAvalable;
            }
            set
            {
                if (value == _isNotAvalable)
                {
                    return;
                }
                _isNotAvalable = value;
                NotifyOfPropertyChange(() => IsNotAvalable);
            }
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        public IObservableCollection<KeyValuePair<CodePageEnum, string>> CodePages { get; }


        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public CodePageEnum SelectedCodePage
        {
            // Maps to sidConfig.Code_page; the view picks it from CodePages.
            get
            {
                return _selectedCodePage;
            }
            set
            {
                // Every editable setter follows this pattern. An equal value returns before any
                // notification, so re-applying the device value does nothing. Otherwise the setter
                // notifies and, unless _internalChanges is set, marks the form as changed.
                if (value.Equals(_selectedCodePage))
                {
                    return;
                }
                _selectedCodePage = value;
                NotifyOfPropertyChange(() => SelectedCodePage);
                
                if (!_internalChanges)
                {
                    HasChanges = true;
                }
            }

        }


        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public string IdCode
        {
            // Written to and read from sidConfig.Code.
            get
            {
                return _idCode;
            }
            set
            {
                if (value == _idCode)
                {
                    return;
                }
                _idCode = value;
                NotifyOfPropertyChange(() => IdCode);
                if (!_internalChanges)
                {
                    HasChanges = true;
                }
            }

        }


        /// <summary>
        /// Gets the value.
        /// </summary>
        public IObservableCollection<KeyValuePair<bool, string>> CodeControlItems { get; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public bool SelectedControlItem
        {
            // Mirrors sidAlarmConfig.Id: true stands for Enable, false for Disable.
            get
            {
                return _selectedControlItem;
            }
            set
            {
                if (value.Equals(_selectedControlItem))
                {
                    return;
                }
                _selectedControlItem = value;
                NotifyOfPropertyChange(() => SelectedControlItem);

                if (!_internalChanges)
                {
                    HasChanges = true;
                }
            }

        }


        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public int KamMin
        {
            // Maps to sidConfig.Kam_min, as KamMax maps to Kam_max; the form does not relate the
            // two values before saving.
            get
            {
                return _kamMin;
            }
            set
            {
                if (value == _kamMin)
                {
                    return;
                }
                _kamMin = value;
                NotifyOfPropertyChange(() => KamMin);
                if (!_internalChanges)
                {
                    HasChanges = true;
                }
            }

        }


        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public int KamMax
        {
            get
            {
                return _kamMax;
            }
            set
            {
                if (value == _kamMax)
                {
                    return;
                }
                _kamMax = value;
                NotifyOfPropertyChange(() => KamMax);
                if (!_internalChanges)
                {
                    HasChanges = true;
                }
            }

        }


        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public int DurationDot
        {
            // DurationDot and DurationDash map to Dot_duration and Dash_duration, each paired with
            // its own tolerance property.
            get
            {
                return _durationDot;
            }
            set
            {
                if (value == _durationDot)
                {
                    return;
                }
                _durationDot = value;
                NotifyOfPropertyChange(() => DurationDot);
                
                if (!_internalChanges)
                {
                    HasChanges = true;
                }
            }

        }


        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public int DurationDotTolerance
        {
            get
            {
                return _durationDotTolerance;
            }
            set
            {
                if (value == _durationDotTolerance)
                {
                    return;
                }
                _durationDotTolerance = value;
                NotifyOfPropertyChange(() => DurationDotTolerance);
                if (!_internalChanges)
                {
                    HasChanges = true;
                }
            }

        }


        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public int DurationDash
        {
            get
            {
                return _durationDash;
            }
            set
            {
                if (value == _durationDash)
                {
                    return;
                }
                _durationDash = value;
                NotifyOfPropertyChange(() => DurationDash);
                if (!_internalChanges)
                {
                    HasChanges = true;
                }
            }

        }


        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public int DurationDashTolerance
        {
            get
            {
                return _durationDashTolerance;
            }
            set
            {
                if (value == _durationDashTolerance)
                {
                    return;
                }
                _durationDashTolerance = value;
                NotifyOfPropertyChange(() => DurationDashTolerance);
                if (!_internalChanges)
                {
                    HasChanges = true;
                }
            }

        }


        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public int SymbolIntrervalTolerance
        {
            // SymbolIntrerval and its tolerance are written to Character_spacing_duration and
            // Character_spacing_tolerance.
            get
            {
                return _symbolIntrervalTolerance;
            }
            set
            {
                if (value == _symbolIntrervalTolerance)
                {
                    return;
                }
                _symbolIntrervalTolerance = value;
                NotifyOfPropertyChange(() => SymbolIntrervalTolerance);
                if (!_internalChanges)
                {
                    HasChanges = true;
                }
            }

        }


        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public int SymbolIntrerval
        {
            get
            {
                return _symbolIntrerval;
            }
            set
            {
                if (value == _symbolIntrerval)
                {
                    return;
                }
                _symbolIntrerval = value;
                NotifyOfPropertyChange(() => SymbolIntrerval);
                if (!_internalChanges)
                {
                    HasChanges = true;
                }
            }

        }


        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public int LetterInterval
        {
            // LetterInterval maps to Letter_spacing_duration, and LetterIntervalDuration maps to
            // Letter_spacing_tolerance.
            get
            {
                return _letterInterval;
            }
            set
            {
                if (value == _letterInterval)
                {
                    return;
                }
                _letterInterval = value;
                NotifyOfPropertyChange(() => LetterInterval);
                if (!_internalChanges)
                {
                    HasChanges = true;
                }
            }

        }


        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public int LetterIntervalDuration
        {
            get
            {
                return _letterIntervalDuration;
            }
            set
            {
                if (value == _letterIntervalDuration)
                {
                    return;
                }
                _letterIntervalDuration = value;
                NotifyOfPropertyChange(() => LetterIntervalDuration);
                if (!_internalChanges)
                {
                    HasChanges = true;
                }
            }

        }


        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public bool SelectedAlarmEnabled
        {
            // Mirrors sidAlarmConfig.Link.Ctrl; UpdateConfigAsync forces it to false when more
            // than one channel is enabled.
            get
            {
                return _selectedAlarmEnabled;
            }
            set
            {
                if (value == _selectedAlarmEnabled)
                {
                    return;
                }
                _selectedAlarmEnabled = value;
                NotifyOfPropertyChange(() => SelectedAlarmEnabled);
                if (!_internalChanges)
                {
                    HasChanges = true;
                }
            }

        }


        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public int AbsenceTime
        {
            // Mirrors sidAlarmConfig.Link.AbsenceTime, cast to int on load.
            get
            {
                return _absenceTime;
            }
            set
            {
                if (value == _absenceTime)
                {
                    return;
                }
                _absenceTime = value;
                NotifyOfPropertyChange(() => AbsenceTime);
                if (!_internalChanges)
                {
                    HasChanges = true;
                }
            }
        }

        #endregion

        #region Load\unload

        /// <summary>
        /// Restores only the visibility flag; a profile without this section leaves the current
        /// visibility unchanged.
        /// </summary>
        public void Load(IProfile profile)
        {
            var vmp = profile.Get<FfmSidCodeConfigViewModelProfile>();
            if (vmp == null)
            {
                return;
            }
            IsVisible = vmp.IsVisible;
        }

        /// <summary>
        /// Writes a fresh profile section holding only IsVisible, so device settings are never
        /// stored in the profile.
        /// </summary>
        public void Save(IProfile profile)
        {
            FfmSidCodeConfigViewModelProfile vmp = new FfmSidCodeConfigViewModelProfile
            {
                IsVisible = IsVisible
            };

            profile.Set(vmp);
        }
        #endregion

        #region Functions
        /// <summary>
        /// Set by UpdateConfigAsync and SaveConfigAsync while the device is accessed, and cleared
        /// in their finally blocks as well as in ResetToDefault's.
        /// </summary>
        public bool IsBusy { 
            get { return _isBusy; } 
            set { if (value == _isBusy) return; _isBusy = value; NotifyOfPropertyChange(() => IsBusy); }
        }

        /// <summary>
        /// True once the user edits a value after the last load. It is copied into CanSaveConfig,
        /// which Caliburn.Micro's naming convention uses to enable the SaveConfig action;
        /// UpdateConfigAsync clears it after a successful load.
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
        
        public bool CanSaveConfig { get { return _canSaveConfig; } set { if (value == _canSaveConfig) return; _canSaveConfig = value; NotifyOfPropertyChange(() => CanSaveConfig); } }
        public void SaveConfig()
        {
            // Starts the save on a long-running task and returns at once. Because SaveConfigAsync
            // is async void, that task ends at its first await, and errors are handled inside
            // SaveConfigAsync, not by the caller.
            Task.Factory.StartNew(SaveConfigAsync, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Asks for confirmation, then reads each config from the device, resets it through its
        /// UrbType instance and writes it back. The SID config goes first and the alarm config
        /// second, and a reload then shows the device's defaults. Answering No leaves the device
        /// untouched.
        /// </summary>
        public async void ResetToDefault()
        {
            if (!IoC.Get<IWindowManager>().AskUserYesNo(RS.FfmSidCodeConfigViewModel_ResetToDefault_Caption, RS.FfmSidCodeConfigViewModel_ResetToDefault_Msg, MessageBoxIconType.Warning))
            {
                return;
            }
            try
            {

                string username = _authService.GetUserName();
                string deviceId = _map.GetDeviceId(_ffm.VirtualPath);

                _logger.Debug($"{deviceId}:User {username} reset to default FFM channel config");
                
                var sidConfig = await _ffm.GetSidConfig().ConfigureAwait(false);
                ((UrbType)sidConfig).GetInstance().resetToDefault();
                await _ffm.SetSidConfig(sidConfig).ConfigureAwait(false);

                var sidAlarmConfig = await _ffm.GetSidAlarmConfig().ConfigureAwait(false);
                ((UrbType)sidAlarmConfig).GetInstance().resetToDefault();
                await _ffm.SetSidAlarmConfig(sidAlarmConfig).ConfigureAwait(false);

                await UpdateConfigAsync().ConfigureAwait(false);
                
            }
            catch (Exception e)
            {
                // Any failure in reading, resetting or writing lands here. Steps already written
                // to the device stay written, since nothing is rolled back.
                _logger.Error(e);
                IoC.Get<IWindowManager>().ShowError(RS.SidCodeViewModel_UpdateAsync_Caption, RS.FfmSidCodeConfigViewModel_ResetToDefault_Message, e);
                SetToUnknown();
            }
            finally
            {
                IsBusy = false;
                _internalChanges = false;
            }
        }

        
        /// <summary>
        /// Read-modify-write: fetches the current configs, overwrites only the fields the form
        /// edits so all other fields keep the device's values, writes them back and reloads. A
        /// clone taken before each edit lets LogChanges log what differed.
        /// </summary>
        private async void SaveConfigAsync()
        {
            try
            {
                string username = _authService.GetUserName();
                string deviceId = _map.GetDeviceId(_ffm.VirtualPath);
                
                _logger.Debug($"{deviceId}:User {username} write FFM channel config");

                // While these are set, edits made in the form during the save do not mark
                // HasChanges.
                IsBusy = true;
                _internalChanges = true;
                var sidConfig = await _ffm.GetSidConfig().ConfigureAwait(false);
                var oldSidConfig = sidConfig.Clone();
                
                sidConfig.Code_page = SelectedCodePage;
                sidConfig.Code = IdCode;
                sidConfig.Kam_min = KamMin;
                sidConfig.Kam_max = KamMax;
                sidConfig.Dot_duration = DurationDot;
                sidConfig.Dot_duration_tolerance = DurationDotTolerance;
                sidConfig.Dash_duration = DurationDash;
                sidConfig.Dash_duration_tolerance = DurationDashTolerance;
                sidConfig.Character_spacing_duration = SymbolIntrerval;
                sidConfig.Character_spacing_tolerance = SymbolIntrervalTolerance;
                sidConfig.Letter_spacing_duration = LetterInterval;
                sidConfig.Letter_spacing_tolerance = LetterIntervalDuration;

                // The SID config is written before the alarm config is read, so a failure here
                // leaves the alarm config as it was.
                await _ffm.SetSidConfig(sidConfig).ConfigureAwait(false);
                
                _logger.LogChanges(LogLevel.Info, c => $"{deviceId}:User '{username}' change sidConfig{c}", oldSidConfig, sidConfig);

                var sidAlarmConfig = await _ffm.GetSidAlarmConfig().ConfigureAwait(false);
                var oldSidAlarmConfig=sidAlarmConfig.Clone();
                
                sidAlarmConfig.Link.AbsenceTime = AbsenceTime;
                sidAlarmConfig.Link.Ctrl = SelectedAlarmEnabled ? AlarmEnabledEnum.Enable : AlarmEnabledEnum.Disable;
                // Booleans map to the enum, true to Enable and false to Disable;
                // SelectedAlarmEnabled drives Link.Ctrl and SelectedControlItem drives Id.
                sidAlarmConfig.Id = SelectedControlItem ? AlarmEnabledEnum.Enable : AlarmEnabledEnum.Disable;

                // Unlike the SID config, the alarm differences are logged before the write, so
                // they appear even if SetSidAlarmConfig then fails.
                _logger.LogChanges(LogLevel.Info, c => $"{deviceId}:User '{username}' change sidAlarmConfig{c}", oldSidAlarmConfig, sidAlarmConfig);
                
                await _ffm.SetSidAlarmConfig(sidAlarmConfig).ConfigureAwait(false);

                // Reloads so the form shows what the device now holds and HasChanges returns to
                // false. If another load is running, the guard in UpdateConfigAsync makes this
                // call return without reloading.
                await UpdateConfigAsync().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                _logger.Error(e);
                IoC.Get<IWindowManager>().ShowError(RS.SidCodeViewModel_UpdateAsync_Caption, RS.SidCodeViewModel_SaveAsync_Message, e);
                SetToUnknown();
            }
            finally
            {
                IsBusy = false;
                _internalChanges = false;
            }

        }

        /// <summary>
        /// 0 when no load is running, 1 while UpdateConfigAsync is busy; switched atomically so
        /// overlapping loads are dropped rather than interleaved.
        /// </summary>
        private int _updateNotComplete;

        public void UpdateConfig()
        {
            // Schedules a reload on a long-running task via the default scheduler and returns
            // without waiting; the config-changed handler uses it.
            Task.Factory.StartNew(UpdateConfigAsync, _cancel.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        /// <summary>
        /// Loads channel, SID and alarm configs from the device into the properties, with only one
        /// run active at a time. During the run _internalChanges keeps setters from marking
        /// changes. On success HasChanges is cleared, which also drops the changed state of any
        /// earlier unsaved edits.
        /// </summary>
        private async Task UpdateConfigAsync()
        {
            // Atomically swaps 0 for 1; a non-zero result means another run holds the flag.
            // Example: while Init's load is in progress a change event arrives, its call sees 1
            // and returns.
            if (Interlocked.CompareExchange(ref _updateNotComplete, 1, 0) != 0)
            {
                return;
            }

            try
            {
                IsBusy = true;
                _internalChanges = true;
                string username = _authService.GetUserName();
                string deviceId = _map.GetDeviceId(_ffm.VirtualPath);

                _logger.Trace($"{deviceId}:User {username} read FFM channel config");

                // Counts channels whose device role is not Disable, and SID code control is
                // offered only when at most one is enabled. Example: channel 1 Disable and
                // channels 2 and 3 in other roles gives enabled = 2, so IsNotAvalable becomes
                // true. With only channel 3 enabled, enabled = 1 and it stays false.
                var common = await _ffm.GetChannelConfig();
                var enabled = 0;

                if (common.Channel1.Dev_role != DeviceRoleEnum.Disable)
                {
                    enabled++;
                }
                if (common.Channel2.Dev_role != DeviceRoleEnum.Disable)
                {
                    enabled++;
                }
                if (common.Channel3.Dev_role != DeviceRoleEnum.Disable)
                {
                    enabled++;
                }
                
                // The previous value is kept so the availability message is logged only when it
                // changes, not on every reload.
                bool lastNotAvailable = IsNotAvalable;
                IsNotAvalable = enabled > 1;
                
                if (lastNotAvailable != IsNotAvalable)
                {
                    if (IsNotAvalable)
                    {
                        _logger.Info($"{deviceId}: Enabled more then one channel(ch1:{common.Channel1.Dev_role},ch2:{common.Channel2.Dev_role}, ch3:{common.Channel3.Dev_role}). IS code control is disabled.");
                    }
                    else
                    {
                        _logger.Info($"{deviceId}: Less then one channel enabled(ch1:{common.Channel1.Dev_role},ch2:{common.Channel2.Dev_role}, ch3:{common.Channel3.Dev_role}). IS code control is enabled.");
                    }
                }


                // Each value is cast to int for the integer properties and goes through the
                // setters, which notify the view but leave HasChanges alone while _internalChanges
                // is set.
                var sidConfig = await _ffm.GetSidConfig();
                SelectedCodePage = sidConfig.Code_page;
                IdCode = sidConfig.Code;
                KamMin = (int)sidConfig.Kam_min;
                KamMax = (int)sidConfig.Kam_max;
                DurationDot = (int)sidConfig.Dot_duration;
                DurationDotTolerance = (int)sidConfig.Dot_duration_tolerance;
                DurationDash = (int)sidConfig.Dash_duration;
                DurationDashTolerance = (int)sidConfig.Dash_duration_tolerance;
                SymbolIntrerval = (int)sidConfig.Character_spacing_duration;
                SymbolIntrervalTolerance = (int)sidConfig.Character_spacing_tolerance;
                LetterInterval = (int)sidConfig.Letter_spacing_duration;
                LetterIntervalDuration = (int)sidConfig.Letter_spacing_tolerance;

                var sidAlarmConfig = await _ffm.GetSidAlarmConfig();
                // Both alarm switches are forced to Disable and written back to the device before
                // the form is filled, so the form then shows them as off whatever the device held.
                if (IsNotAvalable)
                {
                    _logger.Warn($"{deviceId}:Force disable control of SID code");
                    sidAlarmConfig.Link.Ctrl = AlarmEnabledEnum.Disable;
                    sidAlarmConfig.Id = AlarmEnabledEnum.Disable;
                    await _ffm.SetSidAlarmConfig(sidAlarmConfig);
                }

                AbsenceTime = (int)sidAlarmConfig.Link.AbsenceTime;
                SelectedAlarmEnabled = sidAlarmConfig.Link.Ctrl == AlarmEnabledEnum.Enable;
                SelectedControlItem = sidAlarmConfig.Id == AlarmEnabledEnum.Enable;

                // Cleared last, after every setter has run, so the freshly loaded state counts as
                // unmodified.
                HasChanges = false;

            }
            catch (Exception e)
            {
                // Errors are logged and shown but not rethrown, so callers such as Init see a
                // normal completion.
                _logger.Error(e,"Error to update SID config from FFM");
                IoC.Get<IWindowManager>().ShowError(RS.SidCodeViewModel_UpdateAsync_Caption, RS.SidCodeViewModel_UpdateAsync_Message, e);
                SetToUnknown();
            }
            finally
            {
                IsBusy = false;
                _internalChanges = false;
                // Resetting the guard last releases it for the next load; this runs on success and
                // failure alike.
                _updateNotComplete = 0;
            }
        }

        private void SetToUnknown()
        {
        }

        private int _isDisposed;
        public void Dispose()
        {
            // Only the first call unsubscribes and disposes the token source; the atomic flag
            // makes later or concurrent calls return.
            if (Interlocked.CompareExchange(ref _isDisposed, 1, 0) == 1)
            {
                return;
            }
            IoC.Get<IEventAggregator>().Unsubscribe(this);
            _cancel.Dispose();
            
        }

        public IObservableCollection<MenuItem> Menu { get; }


        /// <summary>
        /// Persisted through Load and Save(IProfile), and cleared by DisabeWidget.
        /// </summary>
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
        /// Performs the first load and records the outcome in IsInit. Because UpdateConfigAsync
        /// catches its own errors, a failed device read still yields true here; this catch covers
        /// only exceptions that escape it.
        /// </summary>
        public async Task<bool> Init(CancellationToken cancelToken)
        {
            try
            {
                await UpdateConfigAsync();
                return IsInit = true;
            }
            catch (Exception e)
            {
                IoC.Get<IWindowManager>().ShowError(DisplayName, string.Format(RS.ExtendedGridViewModel_InitException, DisplayName), e);
                return IsInit = false;
            }
        }

        public bool IsInit { get; private set; }

        private bool _isHightLighted;

        /// <summary>
        /// Toggled by GetHighlight and LostHighlight; notifies only on a real change.
        /// </summary>
        public bool IsHighlighted
        {
            get
            {
                return _isHightLighted;
            }
            set
            {
                if (value == _isHightLighted)
                {
                    return;
                }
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
        #endregion

        #region Handlers

        /// <summary>
        /// Ignores config-change events for other devices. For this device it schedules a
        /// background reload, which is dropped if a load is already running.
        /// </summary>
        public void Handle(FfmConfigChangedEvent message)
        {
            if (message.DevicePath != _ffm.VirtualPath)
            {
                return;
            }

            UpdateConfig();
        }
        #endregion
    }
}
