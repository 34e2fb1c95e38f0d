/*
 * Common exporter settings; Custom holds the exporter-specific part serialized as a string.
 */
using System;

namespace ElbeBex.Rdf
{
    public class RdfExportSettings
    {
        public RdfExportType Type { get; set; }
        
        public Guid Id { get; set; }
        
        public string DevicePath { get; set; }

        public string Custom { get; set; }
    }
}
