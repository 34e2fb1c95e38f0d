using System.Windows.Controls;

namespace ElbeBex.DmRcu
{
  /// <summary>
  /// Логика взаимодействия для TagsFilterView.xaml
  /// </summary>
  public partial class TagsFilterView : UserControl
  {
    /// <summary>
    /// Builds the checkable combo box shared by all tag filters.
    /// </summary>
    public TagsFilterView()
    {
      InitializeComponent();
    }
  }
}
