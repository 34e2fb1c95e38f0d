using System.Windows.Controls;

namespace ElbeBex.Mds
{
	/// <summary>
	///     Interaction logic for VerticalPanelView.xaml
	/// </summary>
	public partial class VerticalPanelView 
	{
		public VerticalPanelView()
		{
			InitializeComponent();
		}
	}
}
