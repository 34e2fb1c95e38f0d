/*
 * Tracks one RdfTarget per channel and turns each incoming slice list into target begin, update
 * and end actions plus new frames, published through two Rx subjects. Update indexes the slices by
 * channel number, then, under a lock, walks channels 1 to maxChannelCount. A channel with a slice
 * becomes or stays active and yields a frame; a channel without one ends if it was active.
 * Notifications are sent after the lock is released, all actions before any frame. Recent frames
 * are also kept in a queue sized by frameBufferSize for GetFrames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using Tormeno.Net.Desc;
using ElbeBex.Core;

namespace ElbeBex.Rdf
{
    public class TargetModel : IDisposable, IObservable<RdfTargetAction>, IObservable<RdfTargetFrame>
    {
        private readonly int _maxChannelCount;
        private readonly LimitedQueue<RdfTargetFrame> _queue;
        private readonly object _sync = new object();

        private readonly Subject<RdfTargetAction> _targetSubject = new Subject<RdfTargetAction>();

        private readonly Subject<RdfTargetFrame> _frameSubject = new Subject<RdfTargetFrame>();

        /// <summary>
        /// Slot i holds channel i+1. Slots are created once and reused, getting a fresh ID and
        /// first-detected time each time their channel starts again.
        /// </summary>
        private readonly RdfTarget[] _targets;

        public TargetModel(int frameBufferSize, int maxChannelCount)
        {
            _maxChannelCount = maxChannelCount;
            _queue = new LimitedQueue<RdfTargetFrame>(frameBufferSize);
            _targets = new RdfTarget[maxChannelCount];
            for (var i = 0; i < _targets.Length; i++)
            {
                // Placeholder targets with zero values, minimum times and their 1-based channel
                // number.
                _targets[i] = new RdfTarget(Guid.NewGuid(), 0, 0, 0, DateTime.MinValue, DateTime.MinValue, i + 1);
            }
        }

        public void Update(IAPelengListV3 type, int pelengatorNumber)
        {
            // Duplicate channel numbers keep the first slice: channels 3, 3, 5 give entries for 3,
            // the first one, and 5.
            var dict = new SortedList<long, ISPelengSliceV3>();
            for (var i = 0; i < type.Length; i++)
            {
                if (!dict.ContainsKey(type[i].ChannelNumber))
                {
                    dict.Add(type[i].ChannelNumber, type[i]);
                }
            }

            var newFrames = new List<RdfTargetFrame>();
            var newActions = new List<RdfTargetAction>();
            lock (_sync)
            {
                // Input channel numbers outside 1 to maxChannelCount are never looked up and are
                // dropped.
                for (var i = 1; i <= _maxChannelCount; i++)
                {
                    ISPelengSliceV3 peleng;
                    if (dict.TryGetValue(i, out peleng))
                    {
                        ActiveChannel(pelengatorNumber, _targets[i-1], peleng, newActions, newFrames);
                    }
                    else
                    {
                        PassiveChannel(pelengatorNumber, _targets[i-1], newActions);
                    }
                }
            }

            // Raised outside the lock, so observers run without holding _sync.
            foreach (var d in newActions)
            {
                _targetSubject.OnNext(d);
            }

            foreach (var d in newFrames)
            {
                _frameSubject.OnNext(d);
            }
        }

        private void PassiveChannel(int pelengatorNumber, RdfTarget target, List<RdfTargetAction> newActions)
        {
            // End is emitted only on the active-to-inactive change, so a channel that stays absent
            // produces a single End.
            if (target.IsActive)
            {
                newActions.Add(new RdfTargetAction(RdfTargetActionEnum.End, target));
            }

            target.IsActive = false;
        }

        private void ActiveChannel(int pelengatorNumber, RdfTarget target, ISPelengSliceV3 peleng, List<RdfTargetAction> newActions, List<RdfTargetFrame> newFrames)
        {
            // The frame's brush comes from the channel and pelengator number; every frame is
            // queued and published, whether it begins or updates a target.
            var frame = new RdfTargetFrame(peleng, RdfAppConfig.GetBrush((int) peleng.ChannelNumber, pelengatorNumber));
            _queue.Enqueue(frame);
            newFrames.Add(frame);
            if (target.IsActive)
            {
                target.Update(frame);
                newActions.Add(new RdfTargetAction(RdfTargetActionEnum.Update, target));
            }
            else
            {
                // A formerly idle channel starts a new target with a new ID. The RdfTarget object
                // itself is reused, so observers holding it see later updates.
                target.ID = Guid.NewGuid();
                target.FirstDetectedTime = DateTime.Now;
                target.Update(frame);
                target.IsActive = true;
                newActions.Add(new RdfTargetAction(RdfTargetActionEnum.Begin, target));
            }
        }

        public RdfTarget[] GetTargets()
        {
            lock (_sync)
            {
                // Returns a new array of the active targets, but the targets in it are the live
                // shared objects.
                return _targets.Where(d=>d.IsActive).ToArray();
            }
        }

        public void Dispose()
        {
           // Once disposed, the subjects throw ObjectDisposedException on OnNext, so later Update
           // or SetAllDisable calls fail.
           _targetSubject.Dispose();
           _frameSubject.Dispose();
        }

        public IDisposable Subscribe(IObserver<RdfTargetAction> observer)
        {
            return _targetSubject.Subscribe(observer);
        }

        public IDisposable Subscribe(IObserver<RdfTargetFrame> observer)
        {
            return _frameSubject.Subscribe(observer);
        }

        public RdfTargetFrame[] GetFrames()
        {
            // Returns an array copy of the queued frames.
            return _queue.ToArray();
        }

        /// <summary>
        /// Ends every active channel and publishes one End action each; inactive channels produce
        /// nothing and no frames are sent.
        /// </summary>
        public void SetAllDisable(int pelengatorNumber)
        {
            var actions = new List<RdfTargetAction>(_maxChannelCount);
            for (int i = 1; i <= _maxChannelCount; i++)
            {
                PassiveChannel(pelengatorNumber, _targets[i - 1], actions);
            }

            foreach (var d in actions)
            {
                _targetSubject.OnNext(d);
            }
        }
    }
}
