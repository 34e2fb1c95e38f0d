namespace ElbeBex.DmRcu
{
    /// <summary>
    /// The kit switching buttons of a Group (GroupControlButtonsModel): the common buttons view.
    /// </summary>
    public class GroupControlButtonsView : ControlButtonsView
    {
    }
}
