using System.Windows.Controls;

namespace ElbeBex.Mds
{
	/// <summary>
	///     Interaction logic for VerticalPanelView.xaml
	/// </summary>
	public partial class VerticalPanelView 
	{
		/// <summary>
		/// Empty constructor: no InitializeComponent call here.
		/// </summary>
		public VerticalPanelView()
		{
		}
	}
}
