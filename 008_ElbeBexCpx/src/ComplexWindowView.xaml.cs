using System.Windows;
using MahApps.Metro.Controls;

namespace ElbeBex.Cpx
{
  /// <summary>
  /// Interaction logic for ComplexWindowView.xaml
  /// </summary>
  public partial class ComplexWindowView : MetroWindow
  {
  }
}
