/*
 * Code-behind for the group view; its constructor only calls InitializeComponent to build the
 * control defined in markup.
 */
namespace ElbeBex.DmRcu
{
  using System.Runtime.CompilerServices;
  using System.Windows;
  using System.Windows.Controls;

  using CommonKit;
  using Microsoft.Win32;
  using Net.Services;
  using Net.Services.DmV4;
  using ElbeBex.Core;
  using ElbeBex.View;

  public partial class DmGroupView : UserControl
  {
    public DmGroupView()
    {
      this.InitializeComponent();
    }
  }
}
