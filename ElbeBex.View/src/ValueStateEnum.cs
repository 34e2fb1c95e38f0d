/*
 * Lists value severities; unlike OverflowState, Error is 1 and Warning is 2, so casting between
 * them by number swaps those two.
 */
namespace ElbeBex.View
{
    public enum ValueStateEnum
    {
        Unknown,
        Error,
        Warning,
        Normal
    }
}
