/*
 * View class with an empty constructor that adds nothing to ControlsGroupView.
 */
namespace ElbeBex.Mds.Wizard {
  public class GeneratorViewerView : ControlsGroupView {
    public GeneratorViewerView() {
    }
  }
}
