/*
 * Inherits WordBaseSetView unchanged, giving word 005 its own view type.
 */
namespace ElbeBex.Mds.ManualMode
{
    public class Word005SetView : WordBaseSetView
    { }
}
