using System.Windows;
using MahApps.Metro.Controls;

namespace ElbeBex.Cpx
{
  /// <summary>
  /// Interaction logic for ComplexWindowView.xaml
  /// </summary>
  public partial class ComplexWindowView : MetroWindow
  {
    /// <summary>
    /// Caliburn.Micro pairs this view with ComplexWindowViewModel by name.
    /// </summary>
    public ComplexWindowView()
    {
      InitializeComponent();
    }
  }
}
