using System.Windows.Controls;

namespace ElbeBex.Rdf.RadiationPattern
{
  /// <summary>
  /// Interaction logic for ChartViewerView.xaml
  /// </summary>
  public partial class ChartViewerView : UserControl
  {
    /// <summary>
    /// Builds the chart view from its XAML; no logic of its own.
    /// </summary>
    public ChartViewerView()
    {
      InitializeComponent();
    }
  }
}
