/*
 * Adds nothing to ControlsGroupView; it pairs with Word100ViewModel.
 */
namespace ElbeBex.Mds.VOR.SendWords
{
    public class Word100View : ControlsGroupView
    {
    }
}
