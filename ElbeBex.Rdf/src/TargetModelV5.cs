/*
 * Turns batches of per-channel slices into target lifecycles for a fixed set of channels numbered
 * 1 to maxChannelCount. Update marks each channel active or passive under a lock, collecting
 * Begin, Update and End actions and new frames, then publishes them to subscribers after the lock
 * is released, actions before frames. Every frame is also kept in _queue for GetFrames, and
 * GetTargets returns the currently active targets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;

namespace ElbeBex.Rdf
{
    public class TargetModelV5 : IDisposable, IObservable<RdfTargetAction>, IObservable<RdfTargetFrame>
    {
        private readonly int _maxChannelCount;
        private readonly LimitedQueue<RdfTargetFrame> _queue;
        /// <summary>
        /// Slot i is created once and reused for channel i + 1; each Begin gives it a new ID.
        /// </summary>
        private readonly RdfTarget[] _targets;
        private readonly Subject<RdfTargetAction> _targetSubject = new Subject<RdfTargetAction>();
        private readonly Subject<RdfTargetFrame> _frameSubject = new Subject<RdfTargetFrame>();

        public TargetModelV5(int frameBufferSize, int maxChannelCount)
        {
            _maxChannelCount = maxChannelCount;
            _queue = new LimitedQueue<RdfTargetFrame>(frameBufferSize);
            _targets = new RdfTarget[maxChannelCount];
            for (int i = 0; i < _targets.Length; i++)
            {
                _targets[i] = new RdfTarget(Guid.NewGuid(), 0, 0, 0, DateTime.MinValue, DateTime.MinValue, i + 1);
            }
        }

        private readonly object _sync = new object();

        public void Update(RdfV5.APelengListV4 type, int pelengatorNumber)
        {
            // Indexes slices by channel; for a repeated channel only the first slice is kept, and
            // channels outside 1 to _maxChannelCount are never looked up. E.g. with 4 channels and
            // slices for 2, 2 and 7, only the first slice for channel 2 is used; channel 2 gets
            // Begin or Update, channels 1, 3 and 4 may get End, and 7 is ignored.
            var dict = new SortedList<long, RdfV5.SPelengSliceV4>();
            for (int i = 0; i < type.Length; i++)
            {
                if (!dict.ContainsKey(type[i].ChannelNumber))
                    dict.Add(type[i].ChannelNumber, type[i]);
            }
            var frames = new List<RdfTargetFrame>();
            var actions = new List<RdfTargetAction>();
            lock (_sync)
            {
                for (int i = 1; i <= _maxChannelCount; i++)
                {
                    RdfV5.SPelengSliceV4 peleng;
                    if (dict.TryGetValue(i, out peleng))
                        ActiveChannel(pelengatorNumber, _targets[i - 1], peleng, actions, frames);
                    else
                        PassiveChannel(pelengatorNumber, _targets[i - 1], actions);
                }
            }
            // Observers are called after the lock is released, so their work does not hold _sync.
            foreach (var action in actions)
                _targetSubject.OnNext(action);
            foreach (var action in frames)
                _frameSubject.OnNext(action);
        }

        private void PassiveChannel(int pelengatorNumber, RdfTarget target, List<RdfTargetAction> newActions)
        {
            // An End action is raised only on the active-to-passive transition, so a channel that
            // stays silent raises nothing.
            if (target.IsActive)
                newActions.Add(new RdfTargetAction(RdfTargetActionEnum.End, target));
            target.IsActive = false;
        }

        private void ActiveChannel(int pelengatorNumber, RdfTarget target, RdfV5.SPelengSliceV4 peleng,
            List<RdfTargetAction> newActions, List<RdfTargetFrame> newFrames)
        {

            var newFrame = new RdfTargetFrame(peleng, RdfAppConfig.GetBrush((int)peleng.ChannelNumber, pelengatorNumber));
            _queue.Enqueue(newFrame);
            newFrames.Add(newFrame);

            // A continuing target is updated in place; a newly active one gets a fresh ID and
            // detection time before its Begin action.
            if (target.IsActive)
            {
                target.Update(newFrame);
                newActions.Add(new RdfTargetAction(RdfTargetActionEnum.Update, target));
            }
            else
            {
                target.ID = Guid.NewGuid();
                target.FirstDetectedTime = DateTime.Now;
                target.Update(newFrame);
                target.IsActive = true;
                newActions.Add(new RdfTargetAction(RdfTargetActionEnum.Begin, target));
            }
        }

        public RdfTarget[] GetTargets()
        {
            lock (_sync)
            {
                return _targets.Where(d => d.IsActive).ToArray();
            }
        }

        public void Dispose()
        {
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
            return _queue.ToArray();
        }

        /// <summary>
        /// Ends every active target as if Update had received no slices, and publishes their End
        /// actions.
        /// </summary>
        public void SetAllDisable(int pelengatorNumber)
        {
            var newActions = new List<RdfTargetAction>(_maxChannelCount);
            for (int i = 1; i <= _maxChannelCount; i++)
            {
                PassiveChannel(pelengatorNumber, _targets[i - 1], newActions);
            }
            foreach (var action in newActions)
                _targetSubject.OnNext(action);
        }
    }
}
