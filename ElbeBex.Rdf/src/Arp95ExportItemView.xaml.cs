using System.Windows.Controls;

namespace ElbeBex.Rdf
{
	public partial class Arp95ExportItemView : UserControl
  {
	}
}
