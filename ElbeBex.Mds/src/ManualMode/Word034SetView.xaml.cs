/*
 * Inherits WordBaseSetView unchanged, giving word 034 its own view type.
 */
namespace ElbeBex.Mds.ManualMode
{
    public class Word034SetView : WordBaseSetView
    { }
}
