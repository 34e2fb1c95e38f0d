/*
 * Defines a four-level state enum; Unknown is value zero, so it is the default.
 */
namespace ElbeBex.Rdf
{
    public enum StateEnum
    {
        Unknown,
        Normal,
        Warning,
        Error
    }
}
