/*
 * Result codes for an about box: close, open console, or open log.
 */
namespace ElbeBex.View
{
    public enum AboutBoxResult
    {
        Ok = 0,
        OpenConsole = 1,
        OpenLog = 2
    }
}
