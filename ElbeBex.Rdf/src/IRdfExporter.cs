/*
 * A disposable exporter keyed by Id that handles frame, state and target-action events, publishes
 * its info on OnChanged, takes settings through Update, and is advanced by Tick and SecondTick.
 */
using System;
using Caliburn.Micro;
using ElbeBex.UrbNet;

namespace ElbeBex.Rdf
{
    public interface IRdfExporter: IHandle<RdfExportFrameEvent>, IHandle, IHandle<RdfExportStateEvent>, IHandle<RdfExportTargetAction>,IDisposable
    {
        Guid Id { get; }

        IObservable<RdfExportInfo> OnChanged { get; }

        RdfExportInfo GetInfo();
        void Update(RdfExportSettings settings);

        void SecondTick(long delta);

        RdfExportSettings GetSettings();

        void Tick(TimeSpan l);
    }
}
