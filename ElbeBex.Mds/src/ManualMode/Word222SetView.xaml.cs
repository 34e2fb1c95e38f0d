/*
 * Inherits WordBaseSetView unchanged, giving word 222 its own view type.
 */
namespace ElbeBex.Mds.ManualMode
{
    public class Word222SetView : WordBaseSetView
    {}
}
