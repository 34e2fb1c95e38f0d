using System.Windows;

namespace ElbeBex.Cpx
{
  /// <summary>
  /// Interaction logic for UnitView.xaml
  /// </summary>
  public partial class UnitView
  {
    /// <summary>
    /// Controls are named after view-model members, which Caliburn.Micro binds by convention.
    /// </summary>
    public UnitView()
    {
      InitializeComponent();
    }
  }
}
