
/*
 * Immutable pair of a StatusType and a boolean, both fixed at construction.
 */
namespace ElbeBex.Mds
{
    public class ScriptStatus
    {
        public ScriptStatus(StatusType type, bool value)
        {
            Type = type;
            Value = value;
        }

        public StatusType Type { get; }

        public bool Value { get; }
    }
}
