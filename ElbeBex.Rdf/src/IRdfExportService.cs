/*
 * Contract for a network service that keeps exporters by id, handles frame, state and
 * target-action events through Caliburn.Micro's IHandle, and reports list changes on OnChanged.
 */
using System;
using Caliburn.Micro;
using ElbeBex.UrbNet;

namespace ElbeBex.Rdf
{
    public interface IRdfExportService : INetService, ElbeBex.UrbNet.IAsyncDisposable,IHandle<RdfExportFrameEvent>,IHandle,IHandle<RdfExportStateEvent>,IHandle<RdfExportTargetAction>
    {
        IObservable<RdfExportAction> OnChanged { get; }

       /// <summary>
       /// Load and Save exchange the whole exporter list as one settings object.
       /// </summary>
       void LoadSettings(RdfExportListSettings sett);
       RdfExportListSettings SaveSettings();

       RdfExportInfo[] GetExist();


        void AddExporter(RdfExportSettings settings);
        void RemoveExporter(Guid id);

        void UpdateSettings(RdfExportSettings settings);
    }
}
