/*
 * A Caliburn.Micro screen for one export entry, identified by Id and refreshed through Update.
 */
using System;
using Caliburn.Micro;

namespace ElbeBex.Rdf
{
    public interface IRdfExportItem : IScreen
    {
        Guid Id { get; }

        void Update(RdfExportInfo info);
    }
}
