/*
 * Trace filter contract: observe each event, then build a predicate over events.
 */
using System;
using Net.Services.Trace;

namespace ElbeBex.TraceViewer
{
    public interface IFilter
    {
        void OnMessage(TraceEventViewModel info);

        Func<TraceEventViewModel, bool> GenerateFilter();

    }
}
