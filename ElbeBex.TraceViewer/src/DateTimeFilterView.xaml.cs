using System.Windows.Controls;

namespace ElbeBex.TraceViewer
{
  /// <summary>
  /// The date range of the journal.
  /// </summary>
  public partial class DateTimeFilterView : UserControl
  {
    public DateTimeFilterView()
    {
      InitializeComponent();
    }
  }
}
