/*
 * Code-behind whose only job is loading the UserConfigView XAML markup.
 */
using System.Windows;

namespace ElbeBex.Mds
{
	public partial class UserConfigView
	{
		public UserConfigView()
		{
			InitializeComponent();
		}
	}
}
