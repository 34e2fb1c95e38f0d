/*
 * Code-behind for a UserControl; its constructor only loads the XAML content.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElbeBex.Rdf
{
	public partial class RdfExportGroupView : UserControl
  {
    public RdfExportGroupView()
    {
      InitializeComponent();
    }
	}
}
