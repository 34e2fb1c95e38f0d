/*
 * Inherits WordBaseSetView unchanged, giving word 027 its own view type.
 */
namespace ElbeBex.Mds.ManualMode
{
    public class Word027SetView : WordBaseSetView
    {
    }
}
