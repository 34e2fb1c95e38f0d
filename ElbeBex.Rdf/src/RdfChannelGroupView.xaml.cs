/*
 * Code-behind for a MetroWindow; its constructor only loads the XAML content.
 */
using MahApps.Metro.Controls;

namespace ElbeBex.Rdf
{
  public partial class RdfChannelGroupView : MetroWindow
  {
    public RdfChannelGroupView()
    {
      InitializeComponent();
    }
  }
}
