using System.Windows.Controls;

namespace ElbeBex.TraceViewer
{
  /// <summary>
  /// The checkable list of tag values shared by the address, object, subject and user filters.
  /// </summary>
  public partial class TagsFilterView : UserControl
  {
    public TagsFilterView()
    {
      InitializeComponent();
    }
  }
}
