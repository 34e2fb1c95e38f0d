/*
 * Grades a value against lower and upper limits; members run from MinError (1) through Normal (3)
 * to MaxError (5), with Unknown at zero.
 */
namespace ElbeBex.View
{
    public enum ValueOverflowState
    {
        Unknown,
        MinError,
        MinWarning,
        Normal,
        MaxWarning,
        MaxError,
    }
}
