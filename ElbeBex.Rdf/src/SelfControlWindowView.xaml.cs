using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;

namespace ElbeBex.Rdf
{
	public partial class SelfControlWindowView : UserControl
	{
	}
}
