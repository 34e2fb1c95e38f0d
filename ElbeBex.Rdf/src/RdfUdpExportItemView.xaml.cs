using System.Windows.Controls;

namespace ElbeBex.Rdf
{
	public partial class RdfUdpExportItemView : UserControl
  {
	}
}
