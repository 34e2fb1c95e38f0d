/*
 * Adds nothing to ControlsGroupView; it pairs with Word110ViewModel.
 */
namespace ElbeBex.Mds.VOR.SendWords
{
    public class Word110View : ControlsGroupView
    {
    }
}
