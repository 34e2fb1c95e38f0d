/*
 * Inherits WordsSetView unchanged, giving the ILS words set its own view type.
 */
namespace ElbeBex.Mds.ManualMode
{
    public class IlsWordsSetView : WordsSetView
    { }
}
