/*
 * Immutable pairing of an action type with the exporter info it concerns.
 */
namespace ElbeBex.Rdf
{
    public class RdfExportAction
    {
        public RdfExportAction(RdfExportActionType type, RdfExportInfo info)
        {
            Type = type;
            Info = info;
        }

        public RdfExportActionType Type { get; private set; }

        public RdfExportInfo Info { get; private set; }
    }
}
