/*
 * Declares an empty ControlsGroupView subclass as the VOR output selector view.
 */
namespace ElbeBex.Mds.ManualMode
{
  public class VorOutputSelectorView : ControlsGroupView
  {
  }
}
