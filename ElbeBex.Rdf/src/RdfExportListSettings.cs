/*
 * A list of exporter settings with no members of its own.
 */
using System.Collections.Generic;

namespace ElbeBex.Rdf
{
    
    public class RdfExportListSettings : List<RdfExportSettings>
    { }
}
