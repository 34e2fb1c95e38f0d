/*
 * Code-behind whose constructor only loads the window's XAML content.
 */
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ElbeBex.Rdf 
{
	public partial class RdfWindowView 
	{
		public RdfWindowView() 
		{
			InitializeComponent();
		}
	}
}
