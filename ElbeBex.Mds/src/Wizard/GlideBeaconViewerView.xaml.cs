/*
 * View class with an empty constructor that adds nothing to ControlsGroupView.
 */
namespace ElbeBex.Mds.Wizard {
  public class GlideBeaconViewerView : ControlsGroupView {
    public GlideBeaconViewerView() {
    }
  }
}
