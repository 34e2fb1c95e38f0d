/*
 * Samples one kit's reply-pulse shape through a CallbackSampler and draws it as a single
 * LiveCharts line. Each sample goes to OnShape, which replaces the chart points on the UI thread.
 * IsVisible switches the sampler on and off and is saved to and restored from the profile. Dispose
 * cancels the shared token, then disposes the sampler and finally the token source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using CommonKit;
using ElbeBex.Core.Config;
using ElbeBex.Core.Profiles;
using ElbeBex.RcuV2.Annotations;
using LiveCharts;
using LiveCharts.Wpf;
using Net.Services.Beacons;
using Net.Services.CDMEv21;

namespace ElbeBex.RcuV2
{
    /// <summary>
    /// The shape of a DME kit's reply pulses, read once a second while the widget and its curve are
    /// shown (and at once when the user shows the curve again).
    /// </summary>
    public class DmeV21ShapeViewModel : Screen, IWidget
    {
        private readonly CallbackSampler<IReadOnlyList<double>> _sampler;
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        /// <summary>
        /// This is the single buffer behind the LineSeries; it is changed only inside UI-thread
        /// callbacks.
        /// </summary>
        private readonly ChartValues<double> _values = new ChartValues<double>();
        private bool _isVisible = true;
        private bool _isHighlighted;
        /// <summary>
        /// This is an int and not a bool so that Interlocked can guard Dispose.
        /// </summary>
        private int _isDisposed;

        public DmeV21ShapeViewModel([NotNull] IDmeV2M1 dme, DmeV21KitEnum kit)
        {
            if (dme == null) throw new ArgumentNullException(nameof(dme));

            DisplayName = RS.DmeV21ShapeViewModel_DmeV21ShapeViewModel_DisplayName + DmeV2M1Helper.GetDisplayName(kit);
            // The series is added on the UI thread because LiveCharts collections are bound to the
            // view.
            Execute.OnUIThread(() => Series.Add(new LineSeries { Title = DmeV2M1Helper.GetDisplayName(kit), Values = _values }));
            // The sampler reads the shape for this kit through DmeV2M1Helper and stops when
            // _cancel is cancelled.
            _sampler = new CallbackSampler<IReadOnlyList<double>>(TimeSpan.FromMilliseconds(50), TimeSpan.FromSeconds(1), () => DmeV2M1Helper.GetShapeRtt(dme, kit), _cancel.Token);
            _sampler.Subscribe(OnShape);
        }

        public SeriesCollection Series { get; } = new SeriesCollection();

        public IObservableCollection<MenuItem> Menu { get; } = new BindableCollection<MenuItem>();

        private void OnShape(Sample<IReadOnlyList<double>> sample)
        {
            Execute.OnUIThread(() =>
            {
                // The old points are cleared before the error check, so a failed read leaves an
                // empty curve rather than a stale one.
                _values.Clear();
                if (!sample.IsError)
                    foreach (var v in sample.Value) _values.Add(v);
            });
        }

        /// <summary>
        /// Reads the shape now.
        /// </summary>
        public void ManualUpdate()
        {
            _sampler.ManualUpdate();
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (value == _isVisible) return;
                _isVisible = value;
                // Hiding the widget stops sampling; showing it again starts sampling.
                _sampler.IsEnabled = value;
                NotifyOfPropertyChange(() => IsVisible);
            }
        }

        public Task<bool> Init(CancellationToken cancelToken)
        {
            // This only marks the widget as initialised; no device read happens here.
            IsInit = true;
            return Task.FromResult(true);
        }

        public bool IsInit { get; set; }

        public bool IsHighlighted
        {
            get { return _isHighlighted; }
            set
            {
                if (value == _isHighlighted) return;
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

        public void Load(IProfile profile)
        {
            // This goes through the setter, so a saved IsVisible of false also disables the
            // sampler.
            IsVisible = profile.Get<DmeV21ShapeViewModelConfig>().IsVisible;
        }

        public void Save(IProfile profile)
        {
            profile.Set(new DmeV21ShapeViewModelConfig { IsVisible = IsVisible });
        }

        public void Dispose()
        {
            // Only the first call gets past this check, so repeated Dispose calls do not cancel or
            // dispose twice.
            if (Interlocked.CompareExchange(ref _isDisposed, 1, 0) == 1) return;
            // Cancellation comes before disposal so the sampler is stopped before its token source
            // goes away.
            _cancel.Cancel();
            _sampler.Dispose();
            _cancel.Dispose();
        }
    }
}
