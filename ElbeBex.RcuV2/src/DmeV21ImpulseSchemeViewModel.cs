/*
 * Shows one kit's DME impulse measurements as a widget: width, rise, fall and span, each with a
 * rating, plus the kit's state. A CallbackSampler polls DmeV2M1Helper.GetImpulseRtt for the given
 * kit and hands each Sample to OnTelemetry. OnTelemetry turns the sample into formatted strings
 * and ratings that raise change notifications. The device's ComplexStatus stream feeds KitState
 * separately. Visibility, which Load restores and Save stores, switches the sampler's IsEnabled,
 * and one CancellationTokenSource ends both the sampler and the status subscriptions when Dispose
 * runs.
 */
namespace ElbeBex.RcuV2
{
    using System;
    using System.Reactive.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Caliburn.Micro;

    using CommonKit;

    using Net.Services.Beacons;
    using Net.Services.CDMEv21;
    using Net.Services.Rcu;
    using RatingEnum = Net.Services.CDMEv21.RatingEnum;

    using ElbeBex.Core.Config;
    using ElbeBex.RcuV2.Annotations;

    public class DmeV21ImpulseSchemeViewModel : Screen, IWidget
    {
        private bool _isVisible;

        public KitStateViewModel KitState { get; } = new KitStateViewModel();

        private string _impulseWidth;

        private string _impulseRise;

        private string _impulseFall;

        private string _impulseSpan;

        /// <summary>
        /// Shown in every value field after a failed sample.
        /// </summary>
        private const string UnknownValueString = "?";

        /// <summary>
        /// Created once in the constructor; its IsEnabled follows IsVisible and it is disposed in
        /// Dispose.
        /// </summary>
        private readonly CallbackSampler<ImpulseStat> _rttSampler;

        private string _impulseUnit;

        private RatingEnum _impulseWidthRating;

        private RatingEnum _impulseRiseRating;

        private RatingEnum _impulseFallRating;

        private RatingEnum _impulseSpanRating;

        /// <summary>
        /// Shared by the sampler and both ComplexStatus subscriptions, so a single Cancel stops all
        /// of them.
        /// </summary>
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();

        private bool _isHightLighted;

        /// <summary>
        /// 0 while live, 1 once Dispose has run; it is an int so that Interlocked.CompareExchange
        /// can flip it.
        /// </summary>
        private int _isDisposed;

        public DmeV21ImpulseSchemeViewModel([NotNull] IDmeV2M1 dme, DmeV21KitEnum kit)
        {
            if (dme == null)
            {
                throw new ArgumentNullException(nameof(dme));
            }

            this.Menu = new BindableCollection<MenuItem>();
            // The title is a resource prefix followed by the kit's display name, so the Kit1 and
            // Kit2 widgets get different titles.
            this.DisplayName = RS.DmeV21ImpulseSchemeViewModel_DmeV21ImpulseSchemeViewModel_DisplayName + DmeV2M1Helper.GetDisplayName(kit);
            this.ImpulseUnit = RS.DmeV21ImpulseSchemeViewModel_DmeV21ImpulseSchemeViewModel_Us;
            // The sampler calls GetImpulseRtt for this device and kit; the 50 ms and 1 s spans are
            // its two timing arguments, whose roles CallbackSampler defines.
            this._rttSampler = new CallbackSampler<ImpulseStat>(TimeSpan.FromMilliseconds(50), TimeSpan.FromSeconds(1), () => DmeV2M1Helper.GetImpulseRtt(dme, kit), this._cancel.Token);
            // Each sample, good or failed, reaches OnTelemetry.
            this._rttSampler.Subscribe(this.OnTelemetry);
            // Error-free statuses are reduced to this kit's state and pushed into KitState; the
            // token ends the subscription on Dispose.
            dme.ComplexStatus.Where(c => c.IsError == false).Select(c => DmeV2M1Helper.GetKitState(c.Value, kit).State).Subscribe(this.KitState, this._cancel.Token);
            // Error statuses become KitStateEnum.Unknown, so a status failure shows as Unknown
            // rather than leaving the last good state on screen.
            dme.ComplexStatus.Where(c => c.IsError).Select(c => KitStateEnum.Unknown).Subscribe(this.KitState, this._cancel.Token);
        }

        /// <summary>
        /// Hides the widget; through the IsVisible setter this also sets the sampler's IsEnabled to
        /// false.
        /// </summary>
        public void DisabeWidget()
        {
            this.IsVisible = false;
        }

        public string ImpulseUnit
        {
            get { return this._impulseUnit; }
            set
            {
                // Writes of the same value are dropped, so bindings get no redundant
                // notifications; every setter below follows this pattern.
                if (value == this._impulseUnit)
                {
                    return;
                }
                this._impulseUnit = value;
                this.NotifyOfPropertyChange(() => this.ImpulseUnit);
            }
        }

        /// <summary>
        /// A failed sample sets all four values to the unknown marker and all four ratings to
        /// Unknown. Returning early keeps the good-sample path from reading sample.Value.
        /// </summary>
        private void OnTelemetry(Sample<ImpulseStat> sample)
        {
            if (sample.IsError)
            {
                this.ImpulseWidth = UnknownValueString;
                this.ImpulseRise = UnknownValueString;
                this.ImpulseFall = UnknownValueString;
                this.ImpulseSpan = UnknownValueString;
                this.ImpulseWidthRating = RatingEnum.Unknown;
                this.ImpulseRiseRating = RatingEnum.Unknown;
                this.ImpulseFallRating = RatingEnum.Unknown;
                this.ImpulseSpanRating = RatingEnum.Unknown;
                return;
            }

            // Width, rise and fall show one decimal and span shows two, in the current culture.
            // For example, a Cur of 1.234 gives "1.2" here and "1.23" for span. Each value is
            // paired with its Rank.
            this.ImpulseWidth = sample.Value.Width.Cur.ToString("F1");
            this.ImpulseWidthRating = sample.Value.Width.Rank;
            this.ImpulseRise = sample.Value.Rise.Cur.ToString("F1");
            this.ImpulseRiseRating = sample.Value.Rise.Rank;
            this.ImpulseFall = sample.Value.Fall.Cur.ToString("F1");
            this.ImpulseFallRating = sample.Value.Fall.Rank;
            this.ImpulseSpan = sample.Value.Span.Cur.ToString("F2");
            this.ImpulseSpanRating = sample.Value.Span.Rank;
        }

        public RatingEnum ImpulseWidthRating
        {
            get { return this._impulseWidthRating; }
            set
            {
                if (Equals(value, this._impulseWidthRating))
                {
                    return;
                }
                this._impulseWidthRating = value;
                this.NotifyOfPropertyChange(() => this.ImpulseWidthRating);
            }
        }

        public RatingEnum ImpulseRiseRating
        {
            get { return this._impulseRiseRating; }
            set
            {
                if (value == this._impulseRiseRating)
                {
                    return;
                }
                this._impulseRiseRating = value;
                this.NotifyOfPropertyChange(() => this.ImpulseRiseRating);
            }
        }

        public RatingEnum ImpulseFallRating
        {
            get { return this._impulseFallRating; }
            set
            {
                if (value == this._impulseFallRating)
                {
                    return;
                }
                this._impulseFallRating = value;
                this.NotifyOfPropertyChange(() => this.ImpulseFallRating);
            }
        }

        public RatingEnum ImpulseSpanRating
        {
            get { return this._impulseSpanRating; }
            set
            {
                if (value == this._impulseSpanRating)
                {
                    return;
                }
                this._impulseSpanRating = value;
                this.NotifyOfPropertyChange(() => this.ImpulseSpanRating);
            }
        }

        public string ImpulseWidth
        {
            get { return this._impulseWidth; }
            set
            {
                if (value == this._impulseWidth)
                {
                    return;
                }
                this._impulseWidth = value;
                this.NotifyOfPropertyChange(() => this.ImpulseWidth);
            }
        }

        public string ImpulseRise
        {
            get { return this._impulseRise; }
            set
            {
                if (value == this._impulseRise)
                {
                    return;
                }
                this._impulseRise = value;
                this.NotifyOfPropertyChange(() => this.ImpulseRise);
            }
        }

        public string ImpulseFall
        {
            get { return this._impulseFall; }
            set
            {
                if (value == this._impulseFall)
                {
                    return;
                }
                this._impulseFall = value;
                this.NotifyOfPropertyChange(() => this.ImpulseFall);
            }
        }

        public string ImpulseSpan
        {
            get { return this._impulseSpan; }
            set
            {
                if (value == this._impulseSpan)
                {
                    return;
                }
                this._impulseSpan = value;
                this.NotifyOfPropertyChange(() => this.ImpulseSpan);
            }
        }

        public void Load(Core.Profiles.IProfile profile)
        {
            var config = profile.Get<DmeV21ImpulseSchemeViewModelConfig>();
            // A profile without this config leaves visibility as it is.
            if (config == null)
            {
                return;
            }

            this.IsVisible = config.IsVisible;
        }

        public void Save(Core.Profiles.IProfile profile)
        {
            // Only visibility is persisted.
            var config = new DmeV21ImpulseSchemeViewModelConfig { IsVisible = this.IsVisible };
            profile.Set(config);
        }

        public void Dispose()
        {
            // Only the first call swaps 0 for 1 and goes on; later or concurrent calls return
            // here.
            if (Interlocked.CompareExchange(ref this._isDisposed, 1, 0) == 1)
            {
                return;
            }

            // Cancelling first ends the status subscriptions and the sampler's token before the
            // sampler is disposed. The token source is disposed last because the sampler was built
            // on its token.
            this._cancel?.Cancel();
            this._rttSampler?.Dispose();
            this._cancel?.Dispose();
        }

        public IObservableCollection<MenuItem> Menu { get; }

        public bool IsVisible
        {
            get { return this._isVisible; }
            set
            {
                if (value == this._isVisible)
                {
                    return;
                }
                this._isVisible = value;
                // Visibility drives the sampler's IsEnabled, so this setter is the one place where
                // sampling is switched on or off.
                this._rttSampler.IsEnabled = value;
                this.NotifyOfPropertyChange(() => this.IsVisible);
            }
        }

        /// <summary>
        /// Does no async work: it marks the widget as initialised and returns an already completed
        /// true.
        /// </summary>
        public Task<bool> Init(CancellationToken cancelToken)
        {
            this.IsInit = true;
            return Task.FromResult(true);
        }

        public bool IsInit { get; set; }

        public bool IsHighlighted
        {
            get { return this._isHightLighted; }
            set
            {
                if (value == this._isHightLighted)
                {
                    return;
                }

                this._isHightLighted = value;
                this.NotifyOfPropertyChange(() => this.IsHighlighted);
            }
        }

        /// <summary>
        /// GetHighlight and LostHighlight only set IsHighlighted, which notifies only on an actual
        /// change.
        /// </summary>
        public void GetHighlight()
        {
            this.IsHighlighted = true;
        }

        public void LostHighlight()
        {
            this.IsHighlighted = false;
        }
    }
}
