/*
 * Declares the right panel view as a VerticalPanelView with no added behavior.
 */
namespace ElbeBex.RcuV2
{
  public class RightPanelView : VerticalPanelView
  {
    public RightPanelView()
    {
    }
  }
}
