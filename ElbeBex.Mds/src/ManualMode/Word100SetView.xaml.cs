/*
 * Inherits WordBaseSetView unchanged, giving word 100 its own view type.
 */
namespace ElbeBex.Mds.ManualMode
{
    public class Word100SetView : WordBaseSetView
    {
    }
}
