/*
 * Exposes the maximum modulation power of two kits on a glide device for editing, along with each
 * kit's live state. The constructor subscribes both state view models to the device status stream
 * and maps error samples to Unknown. These subscriptions end when Dispose cancels the shared
 * token. Update reads both kit configurations on a background task into ValueKit1/ValueKit2 and
 * the Min/Max range, and Save writes the edited values back and then calls Update to re-read them.
 * The _internalChange flag separates values loaded from the device from user edits, so only user
 * edits turn on CanSave. Visibility is the only setting stored in profiles.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using CommonKit;
using ElbeBex.RcuV2.Annotations;
using NLog;
using ElbeBex.Core;
using ElbeBex.Core.Config;
using ElbeBex.Core.Profiles;
using Net.Services.Beacons;
using Net.Services.Drivers.CfgGlideV2;
using Net.Services.Rcu;
using ElbeBex.View;

namespace ElbeBex.RcuV2
{
    public class GlideModPowerViewModel : Screen, IWidget, ISupportProfiles
    {
        private readonly IGlideV2 _glide;
        public KitStateViewModel StateKit1 { get; } = new KitStateViewModel();
        public KitStateViewModel StateKit2 { get; } = new KitStateViewModel();
        public IObservableCollection<MenuItem> Menu { get; } = new BindableCollection<MenuItem>();
        private bool _isVisible;
        private double _min;
        private double _max;
        private double _valueKit1;
        private double _valueKit2;
        private bool _isHighlighted;
        private bool _canSave;
        /// <summary>
        /// True while the code itself assigns ValueKit1/ValueKit2, so those writes do not set
        /// CanSave.
        /// </summary>
        private bool _internalChange;
        private bool _isBusy;
        /// <summary>
        /// An int rather than a bool so Dispose can flip it atomically with
        /// Interlocked.CompareExchange.
        /// </summary>
        private int _isDisposed;
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Its token is passed to each of the four status subscriptions, and cancelling it in
        /// Dispose ends them.
        /// </summary>
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        private bool _isNotBusy = true;
        private string _stringFormat = RS.GlideModPowerViewModel__stringFormat__0_N1__dBm;



        public GlideModPowerViewModel([NotNull] IGlideV2 glide)
        {
            if (glide == null)
                throw new ArgumentNullException(nameof(glide));
            _glide = glide;

            // Healthy samples feed the kit's reported state, and the next subscription maps error
            // samples to Unknown, so an error sample replaces the last state instead of leaving it
            // in place.
            _glide.ComplexStatus
                .Where(c => !c.IsError)
                .Select(c => c.Value.Kit1.State)
                .Subscribe(StateKit1, _cancel.Token);

            _glide.ComplexStatus
                .Where(c => c.IsError)
                .Select(_ => KitStateEnum.Unknown)
                .Subscribe(StateKit1, _cancel.Token);

            // The same pair of subscriptions for kit 2, reading Kit2 from the same samples.
            _glide.ComplexStatus
                .Where(c => !c.IsError)
                .Select(c => c.Value.Kit2.State)
                .Subscribe(StateKit2, _cancel.Token);

            _glide.ComplexStatus
                .Where(c => c.IsError)
                .Select(_ => KitStateEnum.Unknown)
                .Subscribe(StateKit2, _cancel.Token);

            DisplayName = RS.GlideModPowerViewModel_GlideModPowerViewModel_DisplayName;
            // Assigned once; the callback reads StringFormat on each call, so a later format
            // change applies to the next label drawn.
            LabelFormatter = LabelFormatterCallback;
        }

        public double Min
        {
            get { return _min; }
            set
            {
                if (value.Equals(_min))
                {
                    return;
                }
                _min = value;
                NotifyOfPropertyChange(() => Min);
            }
        }

        public double Max
        {
            get { return _max; }
            set
            {
                if (value.Equals(_max))
                {
                    return;
                }
                _max = value;
                NotifyOfPropertyChange(() => Max);
            }
        }

        public double ValueKit1
        {
            get { return _valueKit1; }
            set
            {
                // double.Equals treats NaN as equal to NaN, so a repeated SetToUnknown raises no
                // second notification.
                if (value.Equals(_valueKit1))
                {
                    return;
                }
                _valueKit1 = value;

                // Only user edits enable saving; loads and resets set _internalChange around their
                // writes.
                if (!_internalChange)
                {
                    CanSave = true;
                }
                NotifyOfPropertyChange(() => ValueKit1);
            }
        }

        public bool CanSave
        {
            get { return _canSave; }
            set
            {
                if (value == _canSave)
                {
                    return;
                }
                _canSave = value;
                NotifyOfPropertyChange(() => CanSave);
            }
        }

        public double ValueKit2
        {
            get { return _valueKit2; }
            set
            {
                if (value.Equals(_valueKit2))
                {
                    return;
                }
                _valueKit2 = value;

                if (!_internalChange)
                {
                    CanSave = true;
                }
                NotifyOfPropertyChange(() => ValueKit2);
            }
        }

        public bool IsNotBusy
        {
            get { return _isNotBusy; }
            set
            {
                if (value == _isNotBusy)
                {
                    return;
                }
                _isNotBusy = value;
                NotifyOfPropertyChange(() => IsNotBusy);
            }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (value == _isBusy)
                {
                    return;
                }
                _isBusy = value;
                // IsNotBusy is kept as the inverse of each change made here.
                IsNotBusy = !value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }

        public void DisabeWidget()
        {
            IsVisible = false;
        }

        public Func<double, string> LabelFormatter { get; }

        private string LabelFormatterCallback(double d)
        {
            return StringFormat.FormatWith(d);
        }

        public string StringFormat
        {
            get { return _stringFormat; }
            set
            {
                if (value == _stringFormat)
                {
                    return;
                }
                _stringFormat = value;
                NotifyOfPropertyChange(() => StringFormat);
            }
        }

        public void Update()
        {
            // InternalUpdate is async void, so the started task finishes at its first await, and
            // no caller can observe completion or errors; failures are handled inside the method.
            Task.Factory.StartNew(InternalUpdate, TaskCreationOptions.LongRunning);
        }

        private async void InternalUpdate()
        {
            try
            {
                IsBusy = true;
                // Set before reading so the assignments below do not enable CanSave; finally
                // clears it even on failure.
                _internalChange = true;
                var kit1 = await _glide.Cfg.GetGPMOD1();
                var kit2 = await _glide.Cfg.GetGPMOD2();

                ValueKit1 = kit1.MaxPower;
                ValueKit2 = kit2.MaxPower;

                // The one displayed range comes from kit 1's power class only.
                Min = kit1.MaxPowerClass.Min;
                Max = kit1.MaxPowerClass.Max;
                // Cleared last, because the loaded values now match the device.
                CanSave = false;
            }
            catch (Exception e)
            {
                _logger.Error(e, "Error to read GPMod config");
                IoC.Get<IWindowManager>().ShowError(RS.GlideModPowerViewModel_InternalSave_Caption, RS.GlideModPowerViewModel_InternalUpdate_Message, e);
                // On a read failure both values become NaN while _internalChange is still set, so
                // CanSave keeps whatever value it had.
                SetToUnknown();
            }
            finally
            {
                _internalChange = false;
                IsBusy = false;
            }
        }

        public void Save()
        {
            Task.Factory.StartNew(InternalSave, TaskCreationOptions.LongRunning);
        }

        private async void InternalSave()
        {
            try
            {
                IsBusy = true;
                // Read-modify-write: the current configurations are fetched so only MaxPower
                // changes, kit 1 and then kit 2 are written, and Update re-reads what the device
                // now holds.
                var kit1 = await _glide.Cfg.GetGPMOD1();
                var kit2 = await _glide.Cfg.GetGPMOD2();
                kit1.MaxPower = ValueKit1;
                kit2.MaxPower = ValueKit2;
                await _glide.Cfg.SetGPMOD1(kit1);
                await _glide.Cfg.SetGPMOD2(kit2);
                Update();
            }
            catch (Exception e)
            {
                _logger.Error(e, "Error to save glide modulator settings");
                IoC.Get<IWindowManager>().ShowError(RS.GlideModPowerViewModel_InternalSave_Caption, RS.GlideModPowerViewModel_InternalSave_Message, e);
                // Wrapped in _internalChange so the NaN reset is not counted as a user edit, then
                // CanSave is cleared so the unknown values cannot be saved.
                _internalChange = true;
                SetToUnknown();
                _internalChange = false;
                CanSave = false;
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void SetToUnknown()
        {
            ValueKit1 = Double.NaN;
            ValueKit2 = Double.NaN;
        }

        public void Load(IProfile profile)
        {
            var cfg = profile.Get<GlideModPowerViewModelProfile>();
            // With no stored profile the current visibility is left as it is.
            if (cfg == null) return;

            IsVisible = cfg.IsVisible;
        }

        public void Save(IProfile profile)
        {
            GlideModPowerViewModelProfile cfg = new GlideModPowerViewModelProfile
            {
                IsVisible = IsVisible
            };

            profile.Set(cfg);
        }

        public void Dispose()
        {
            // Only the first call cancels and disposes the token source; later calls see 1 and
            // return.
            if (Interlocked.CompareExchange(ref _isDisposed, 1, 0) == 1)
            {
                return;
            }
            _cancel.Cancel();
            _cancel.Dispose();
        }
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (value == _isVisible)
                {
                    return;
                }
                _isVisible = value;
                NotifyOfPropertyChange(() => IsVisible);
            }
        }

        public Task<bool> Init(CancellationToken cancelToken)
        {
            // Loading starts without being awaited, so IsInit is true and the task returns true
            // before any values arrive.
            Update();
            IsInit = true;
            return Task.FromResult(true);
        }

        public bool IsInit { get; set; }

        public bool IsHighlighted
        {
            get { return _isHighlighted; }
            set
            {
                if (value == _isHighlighted)
                {
                    return;
                }
                _isHighlighted = value;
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
