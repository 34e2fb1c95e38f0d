namespace ElbeBex.DmRcu
{
    /// <summary>
    /// The kit switching buttons of a Beacon (BeaconControlButtonsModel): the common buttons view.
    /// </summary>
    public class BeaconControlButtonsView : ControlButtonsView
    {
    }
}
