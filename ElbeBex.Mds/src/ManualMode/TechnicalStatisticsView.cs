/*
 * Declares an empty ControlsGroupView subclass as the technical statistics view.
 */
namespace ElbeBex.Mds.ManualMode
{
  public class TechnicalStatisticsView : ControlsGroupView
  {
  }
}
