/*
 * Inherits WordBaseSetView unchanged, giving word 110 its own view type.
 */
namespace ElbeBex.Mds.ManualMode
{
    public class Word110SetView : WordBaseSetView
    { }
}
