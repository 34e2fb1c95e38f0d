using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Controls;

namespace ElbeBex.Rdf
{
	public partial class CalTableWindowView : MetroWindow
	{
	}
}
