using System.Windows;
using System.Windows.Controls;

namespace ElbeBex.Rdf
{
	public partial class RdfAntenn5View : UserControl
	{
	}
}
