/*
 * Exporter snapshot for change subscribers; Settings starts as an empty object rather than null.
 */
using System;

namespace ElbeBex.Rdf
{
    public class RdfExportInfo
    {
        public RdfExportInfo()
        {
            Settings = new RdfExportSettings();
        }

        public RdfExportSettings Settings { get; set; }
        public bool IsConnected { get; set; }
        public string Description { get; set; }
        public Guid Id { get; set; }
    }
}
