/*
 * Turns a stream of bearing frames into a list of live targets and publishes their changes. Frames
 * that pass a near-duplicate filter enter a bounded history and are matched to a target by channel
 * number, which gives a Begin or Update action; OnRequestComplete drops targets unseen for longer
 * than the lifetime and publishes End for each. One lock guards the list and the history, and
 * events are published while it is held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using NLog;

namespace ElbeBex.Rdf
{
    public class TargetListModel : ITargetListModel, IObservable<RdfTargetAction>
    {
        private readonly object _sync = new object();
        private readonly TimeSpan _maxTargetLifeTime;
        private readonly LimitedQueue<RdfTargetFrame> _queue;
        private readonly List<RdfTarget> _targets = new List<RdfTarget>();
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private readonly Subject<RdfTargetAction> _targetsSubject = new Subject<RdfTargetAction>();
        private readonly Subject<RdfTargetFrame> _frameSubject = new Subject<RdfTargetFrame>();
        private RdfTargetFrame _prevFrame;
        private DateTime _lastUpdateDate;
        /// <summary>
        /// Set to 1 while a clean-up pass runs; a call that arrives during a pass returns at once
        /// instead of waiting.
        /// </summary>
        private int _tickInUse;

        public TargetListModel(int frameBufferSize, TimeSpan maxTargetLifeTime )
        {
            _maxTargetLifeTime = maxTargetLifeTime;
            _queue = new LimitedQueue<RdfTargetFrame>(frameBufferSize);
        }

        public void OnRequestComplete()
        {
            if (Interlocked.CompareExchange(ref _tickInUse, 1, 0) != 0) return;

            try
            {
                RdfTarget[] removedTargets = null;

                lock (_sync)
                {
                    var now = DateTime.Now;
                    // With a 30-second lifetime, a target last seen 31 seconds ago is removed.
                    removedTargets = _targets
                        .Where(d => now - d.LastDetectedTime > _maxTargetLifeTime)
                        .ToArray();

                    foreach (var target in removedTargets)
                    {
                        _targets.Remove(target);
                    }

                    // All expired targets leave the list before any End is published; if a
                    // subscriber throws, the remaining End events are skipped but the targets stay
                    // removed.
                    foreach (var target in removedTargets)
                    {
                        _logger.Trace("Remove peleng");
                        
                        _targetsSubject.OnNext(new RdfTargetAction(RdfTargetActionEnum.End, target));
                    }

                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "TargetConnection tick:Error to publish update");
            }
            finally
            {
                Interlocked.Exchange(ref _tickInUse, 0);
            }
        }

        public void OnNext(RdfTargetFrame frame)
        {
            if (!CheckToValid(frame))
            {
                return;
            }

            var action = RdfTargetActionEnum.End;

            lock (_sync)
            {
                _queue.Enqueue(frame);

                // A channel holds at most one target, so a frame on a known channel updates that
                // target rather than starting another.
                var target = _targets
                    .FirstOrDefault(d => d.ChannelNumber == frame.ChannelNumber);

                if (target == null)
                {
                    target = new RdfTarget(frame);
                    _targets.Add(target);
                    action = RdfTargetActionEnum.Begin;
                }
                else
                {
                    target.Update(frame);
                    action = RdfTargetActionEnum.Update;
                }

                try
                {
                    // The frame is published before its target action; a subscriber exception is
                    // logged, and the list change made above is kept.
                    _frameSubject.OnNext(frame);
                    _targetsSubject.OnNext(new RdfTargetAction(action, target));

                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Error to publish targets update events");
                }
            }
        }

        /// <summary>
        /// Accepts the first frame, then any frame whose DetectedTime is more than a second past
        /// the last acceptance, whose channel differs from the previous accepted frame, or whose
        /// direction moved by more than 0.1. After channel 3 at 45.00, a channel 3 frame at 45.05
        /// within that second is dropped, while one at 45.20 is accepted.
        /// </summary>
        private bool CheckToValid(RdfTargetFrame frame)
        {

            if (_prevFrame == null)
            {
                _prevFrame = frame;
                return true;
            }

            // _lastUpdateDate is not set for the first frame, so it still holds its default when
            // the second frame arrives, and that frame therefore always passes this check.
            if (frame.DetectedTime - _lastUpdateDate > TimeSpan.FromSeconds(1))
            {
                _lastUpdateDate = DateTime.Now;
                _prevFrame = frame;
                return true;
            }

            if (_prevFrame.ChannelNumber != frame.ChannelNumber)
            {
                _lastUpdateDate = DateTime.Now;
                _prevFrame = frame;
                return true;
            }

            if (Math.Abs(_prevFrame.Direction - frame.Direction) > 0.1)
            {
                _lastUpdateDate = DateTime.Now;
                _prevFrame = frame;
                return true;
            }

            return false;
        }

        public void OnError(Exception error)
        {
            _logger.Error(error, "Error subscribe frames");
        }

        public void OnCompleted()
        {
            Dispose();
        }

        public IDisposable Subscribe(IObserver<RdfTargetAction> observer)
        {
            return _targetsSubject.Subscribe(observer);
        }

        public IDisposable Subscribe(IObserver<RdfTargetFrame> observer)
        {
            return _frameSubject.Subscribe(observer);
        }

        public void Dispose()
        {
            _logger.Trace("Target list dispose");
            
            _frameSubject?.Dispose();
            _targetsSubject?.Dispose();
        }


        public RdfTarget[] Targets
        {
            get
            {
                lock (_sync)
                {
                    // Returns copies, so callers can iterate without holding the lock while the
                    // live list keeps changing; Frames lists the oldest frame first.
                    return _targets.ToArray();
                }
            }
        }

        public RdfTargetFrame[] Frames
        {
            get
            {
                lock (_sync)
                {
                    return _queue.ToArray();
                }
            }
        }
    }
}
