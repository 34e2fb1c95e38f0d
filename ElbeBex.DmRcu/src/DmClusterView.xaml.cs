/*
 * Code-behind for the cluster view; its constructor only loads the control's markup through
 * InitializeComponent.
 */
namespace ElbeBex.DmRcu
{
  using System.Runtime.CompilerServices;
  using System.Windows;
  using System.Windows.Controls;

  using Microsoft.Win32;
  using Net.Services.DmV4;
  using ElbeBex.Core;
  using ElbeBex.View;
  using CommonKit;

  public partial class DmClusterView : UserControl
  {
    public DmClusterView()
    {
      this.InitializeComponent();
    }
  }
}
