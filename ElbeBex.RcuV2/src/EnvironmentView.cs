/*
 * Declares the environment view with no behavior beyond GroupValueWithStateView.
 */
namespace ElbeBex.RcuV2
{
  public class EnvironmentView : GroupValueWithStateView
  {
    public EnvironmentView()
    {
    }
  }
}
