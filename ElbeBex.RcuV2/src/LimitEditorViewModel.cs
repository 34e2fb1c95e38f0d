/*
 * Screen that shows a live sampled value beside editable limits and a graph. The constructor
 * builds a LimitedValueGraphViewModel and a CallbackSampler over the supplied async callback, then
 * splits the sampler's stream into error and success samples; each sample updates Value and
 * appends a point to Graph. The Min, Max, Avg and WarnPercent setters pass their values on to
 * Graph. Closing through Save or Cancel leads to OnDeactivate with close set, which disposes the
 * sampler and cancels the subscriptions through the shared token.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using CommonKit;

namespace ElbeBex.RcuV2
{
    public class LimitEditorViewModel : Screen, IDisposable
    {
        private bool _isControled;
        private double? _min;
        private double? _max;
        private double? _avg;
        private double? _value;
        private int _warnPercent;
        /// <summary>
        /// All four sampler subscriptions share this token, so cancelling it in Dispose ends them
        /// together.
        /// </summary>
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        private readonly CallbackSampler<double> _rttSampler;
        private string _formatString;
        /// <summary>
        /// 0 while live and 1 once disposed; it is an int so that Interlocked can switch it
        /// atomically.
        /// </summary>
        private int _isDisposed;

        public LimitEditorViewModel(Func<Task<double>> updateValueCallback, MeasureModel[] seriesCollection)
        {
            Graph = new LimitedValueGraphViewModel(seriesCollection.Length, seriesCollection);
            _rttSampler = new CommonKit.CallbackSampler<double>(TimeSpan.FromMilliseconds(100), TimeSpan.FromSeconds(1), updateValueCallback);
            // An error sample sets Value to null and plots a NaN point stamped with DateTime.Now;
            // a success sample sets Value and plots its reading the same way.
            _rttSampler.Where(c => c.IsError).Subscribe(_ => Value = null, _cancel.Token);
            _rttSampler.Where(c => !c.IsError).Subscribe(c => Value = c.Value, _cancel.Token);
            _rttSampler.Where(c => c.IsError).Subscribe(_ => Graph.Add(new MeasureModel(DateTime.Now, double.NaN)), _cancel.Token);
            _rttSampler.Where(c => !c.IsError).Subscribe(c => Graph.Add(new MeasureModel(DateTime.Now, c.Value)), _cancel.Token);
        }


        public LimitedValueGraphViewModel Graph { get; }



        public bool IsControled
        {
            get { return _isControled; }
            set
            {
                if (value == _isControled)
                {
                    return;
                }
                _isControled = value;
                NotifyOfPropertyChange(() => IsControled);
            }
        }

        public string FormatString
        {
            get { return _formatString; }
            set
            {
                if (value == _formatString)
                {
                    return;
                }
                _formatString = value;
                NotifyOfPropertyChange(() => FormatString);
            }
        }

        public double? Min
        {
            get { return _min; }
            set
            {
                // Nullable Equals treats two nulls as equal, so setting null twice raises no
                // change notification.
                if (value.Equals(_min))
                {
                    return;
                }
                _min = value;
                NotifyOfPropertyChange(() => Min);
                // A null limit is stored and announced but not passed on, so Graph keeps its last
                // Min; Max and Avg behave the same way.
                if (value != null)
                    Graph.Min = value.Value;
            }
        }

        public double? Max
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
                if (value != null)
                    Graph.Max = value.Value;
            }
        }

        public double? Avg
        {
            get { return _avg; }
            set
            {
                if (value.Equals(_avg))
                {
                    return;
                }
                _avg = value;
                NotifyOfPropertyChange(() => Avg);
                if (value != null)
                    Graph.Avg = value.Value;
            }
        }

        public double? Value
        {
            get { return _value; }
            set
            {
                if (value.Equals(_value))
                {
                    return;
                }
                _value = value;
                NotifyOfPropertyChange(() => Value);
            }
        }

        public int WarnPercent
        {
            get { return _warnPercent; }
            set
            {
                if (value == _warnPercent)
                {
                    return;
                }
                _warnPercent = value;
                NotifyOfPropertyChange(() => WarnPercent);
                Graph.WarnPercent = value;
            }
        }

        protected override void OnDeactivate(bool close)
        {
            // Only a real close disposes; a plain deactivation keeps sampling.
            if(close)
                Dispose();
            base.OnDeactivate(close);
        }

        public void Dispose()
        {
            // The first call swaps 0 for 1 and goes on; later calls see 1 and return, so the token
            // source is never cancelled or disposed twice.
            if (Interlocked.CompareExchange(ref _isDisposed, 1, 0) == 1)
                return;
            _rttSampler?.Dispose();
            _cancel.Cancel(false);
            _cancel.Dispose();
        }

        public void Save()
        {
            // Closes with result true; Caliburn then deactivates with close set, which runs
            // Dispose.
            TryClose(true);
        }

        public virtual void Cancel()
        {
            TryClose(false);
        }
    }


}
