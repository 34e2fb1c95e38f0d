/*
 * Shows live receive and transmit traffic statistics for a packet trace. Packet infos written to
 * Input are forwarded to a TraceStat. A 30 ms dispatcher timer advances that TraceStat by the
 * wall-clock time it measures. TraceStat reports back through UpdateState, which copies its
 * statistics into change-notifying properties and a fixed collection of chart points for binding.
 */
using System;
using System.ComponentModel.Composition;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using Tormeno.Net;

namespace ElbeBex.PacketViewer
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class TraceStatusViewModel : Screen
    {
        /// <summary>
        /// Upper bound in milliseconds for one tick step, and also the update period handed to
        /// TraceStat.
        /// </summary>
        private const int UpdateMs = 1000;
        /// <summary>
        /// Number of chart points and also TraceStat's window length, so the indices that draw
        /// passes line up with Points.
        /// </summary>
        private const int WindowLength = 50;

        private readonly TraceStat _stat;
        public TraceStatusViewModel()
        {
            _stat = new TraceStat(UpdateState, WindowLength, UpdateMs);

            Points = new BindableCollection<NotifyPoint>();
            // Points is filled once with indices 0 to 49; later updates only change each point's
            // Value.
            for (int i = 0; i < WindowLength; i++)
                Points.Add(new NotifyPoint { Index = i });

            // refresh timer
            _tickSubscribe = Observable.Timer(TimeSpan.FromMilliseconds(30.0), TimeSpan.FromMilliseconds(30.0))
                .ObserveOnDispatcher()
                .Subscribe(tick => TickerTickEvent(tick));

            // Every PacketTraceInfo written to Input goes to TraceStat.push; _infoSubscribe
            // already exists here because field initializers run before the constructor body.
            _infoSubscribe.Subscribe(_stat.push);
        }

        private long _oldTime;
        private IDisposable _tickSubscribe;

        /// <summary>
        /// The owning trace screen activates this one and closes it with itself; only a close
        /// stops the refresh timer.
        /// </summary>
        protected override void OnDeactivate(bool close)
        {
            if (close)
                _tickSubscribe.Dispose();
            base.OnDeactivate(close);
        }

        /// <summary>
        /// Elapsed time is measured from the system clock between calls, not taken from the timer's
        /// argument.
        /// </summary>
        private void TickerTickEvent(double deltaTime)
        {
            var newTime = DateTime.Now.Ticks;
            // DateTime ticks are 100 ns, so dividing by 10000 gives milliseconds; for example,
            // 330000 ticks apart gives 33.
            int deltaMs = (int)((newTime - _oldTime) / 10000);
            _oldTime = newTime;

            // _oldTime has already moved on, so an interval under 1 ms is dropped rather than
            // carried over.
            if (deltaMs < 1)
                return;

            // On the first tick _oldTime is 0, which gives a huge delta; the clamp caps that, and
            // any long stall, at 1000 ms.
            if (deltaMs > UpdateMs)
                deltaMs = UpdateMs;

            _stat.tick(deltaMs);
        }

        private void UpdateState(TraceStat obj, bool isRx, bool isTx)
        {
            // Each point's height is its rx value scaled by 35.
            obj.draw((i, rx, tx) => { Points[i].Value = rx * 35; });

            RxBytes = obj.CurrentRxTickByteCount;
            TxBytes = obj.CurrentTxTickByteCount;
            IsRx = isRx;
            IsTx = isTx;

            RxMax = obj.RxStatistic.abs_byte_max;
            TxMax = obj.TxStatistic.abs_byte_max;
            // Window averages are truncated to int for display.
            RxAvg = (int)obj.RxStatistic.win_byte_avg;
            TxAvg = (int)obj.TxStatistic.win_byte_avg;

            RxAll = obj.RxStatistic.all_byte_count;
            TxAll = obj.TxStatistic.all_byte_count;
        }

        private readonly Subject<PacketTraceInfo> _infoSubscribe = new Subject<PacketTraceInfo>();

        /// <summary>
        /// Write side for packet infos, which reach TraceStat through the subscription made in the
        /// constructor.
        /// </summary>
        public IObserver<PacketTraceInfo> Input
        {
            get { return _infoSubscribe; }
        }

        private bool _isRx;
        public bool IsRx
        {
            get { return _isRx; }
            set
            {
                _isRx = value;
                NotifyOfPropertyChange(() => IsRx);
            }
        }

        private bool _isTx;
        public bool IsTx
        {
            get { return _isTx; }
            set
            {
                _isTx = value;
                NotifyOfPropertyChange(() => IsTx);
            }
        }

        private int _rxBytes;
        public int RxBytes
        {
            get { return _rxBytes; }
            set
            {
                _rxBytes = value;
                NotifyOfPropertyChange(() => RxBytes);
            }
        }

        private int _txBytes;
        public int TxBytes
        {
            get { return _txBytes; }
            set
            {
                _txBytes = value;
                NotifyOfPropertyChange(() => TxBytes);
            }
        }

        private int _rxMax;

        public int RxMax
        {
            get { return _rxMax; }
            set
            {
                _rxMax = value;
                NotifyOfPropertyChange(() => RxMax);
            }
        }

        private int _txMax;

        public int TxMax
        {
            get { return _txMax; }
            set
            {
                _txMax = value;
                NotifyOfPropertyChange(() => TxMax);
            }
        }

        private int _rxAvg;

        public int RxAvg
        {
            get { return _rxAvg; }
            set
            {
                _rxAvg = value;
                NotifyOfPropertyChange(() => RxAvg);
            }
        }

        private int _txAvg;

        public int TxAvg
        {
            get { return _txAvg; }
            set
            {
                _txAvg = value;
                NotifyOfPropertyChange(() => TxAvg);
            }
        }

        private int _rxAll;

        public int RxAll
        {
            get { return _rxAll; }
            set
            {
                _rxAll = value;
                NotifyOfPropertyChange(() => RxAll);
            }
        }


        private int _txAll;

        public int TxAll
        {
            get { return _txAll; }
            set
            {
                _txAll = value;
                NotifyOfPropertyChange(() => TxAll);
            }
        }

        /// <summary>
        /// Set once in the constructor with WindowLength points, and the setter is private, so a
        /// bound chart always sees the same instances.
        /// </summary>
        public BindableCollection<NotifyPoint> Points { get; private set; }
    }
}
