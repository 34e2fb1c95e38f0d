/*
 * Observes incoming target frames and is observable for target actions and frames, with current
 * Targets and Frames.
 */
using System;

namespace ElbeBex.Rdf
{
    public interface ITargetListModel : IObserver<RdfTargetFrame>, IObservable<RdfTargetAction>, IObservable<RdfTargetFrame>, IDisposable
    {
        RdfTarget[] Targets { get; }
        RdfTargetFrame[] Frames { get; }

        void OnRequestComplete();
    }
}
