/*
 * Holds the four grid sizes stored per user for the window; the defaults are star weights used
 * when nothing is saved.
 */
namespace ElbeBex.DmRcu
{
  /// <summary>
  /// Пропорции сетки окна
  /// </summary>
  public class DmWindowGridProportions
  {
    public double LeftColumnGridWidth { get; set; } = 275d;

    public double RightColumnGridWidth { get; set; } = 99d;

    public double UpperRowGridHeight { get; set; } = 320d;

    public double BottomRowGridHeight { get; set; } = 173d;
  }
}
