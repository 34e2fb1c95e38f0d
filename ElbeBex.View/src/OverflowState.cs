/*
 * Lists overflow severities; Unknown is zero, so a default-initialized value reads as Unknown.
 */
namespace ElbeBex.View
{
    public enum OverflowState
    {
        Unknown,
        Warning,
        Error,
        Normal
    }
}
