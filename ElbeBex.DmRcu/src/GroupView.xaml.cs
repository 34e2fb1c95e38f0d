/*
 * Code-behind for the group view that only loads its XAML markup.
 */
using System.Windows.Controls;

namespace ElbeBex.DmRcu
{
	public partial class GroupView : UserControl
	{
		public GroupView()
		{
			this.InitializeComponent();
		}
	}
}
