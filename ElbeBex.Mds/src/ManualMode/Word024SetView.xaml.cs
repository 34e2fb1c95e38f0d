/*
 * Inherits WordBaseSetView unchanged, giving word 024 its own view type.
 */
namespace ElbeBex.Mds.ManualMode
{
    public class Word024SetView : WordBaseSetView
    {
    }
}
