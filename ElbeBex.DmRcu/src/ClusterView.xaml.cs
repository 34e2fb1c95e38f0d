/*
 * Code-behind for the cluster view that only loads its XAML markup.
 */
using System.Windows.Controls;

namespace ElbeBex.DmRcu
{
	public partial class ClusterView : UserControl
	{
		public ClusterView()
		{
			this.InitializeComponent();
		}
	}
}
